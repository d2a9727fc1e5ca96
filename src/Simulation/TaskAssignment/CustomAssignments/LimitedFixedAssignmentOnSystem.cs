/*
 * Custom assignment aimed at a star system. It adds a Target System element at index 1 of the
 * validity context and assigns AssignmentOnSystemStorylet instances for start, stop and complete.
 * IsValidUnassigned tests the validity context with only the system bound. CanTrigger tests the
 * start storylet with assignee and system. Do, Stop and Complete each run one storylet with both.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.TaskAssignment.CustomAssignments
{
	using Telmetra.StarDynasties.Engine.Creator.Story;
	using Telmetra.StarDynasties.Engine.Creator.Story.Context.Elements;
	using Text;

	internal class LimitedFixedAssignmentOnSystem : LimitedFixedAssignmentBase
	{
		private RelatedStarSystem TargetSystem;

		protected override void AddStoryletsAndContext()
		{
			this.TargetSystem = new RelatedStarSystem(variableName: "Target System");
			this.ValidityContextWrapper._Context.AddNonRemovableChild(this.TargetSystem);

			this.AddFixedChild(this.OnStartStorylet = new AssignmentOnSystemStorylet("Storylet On Start", "Start"));
			this.AddFixedChild(this.OnStopStorylet = new AssignmentOnSystemStorylet("Storylet On Stop", "Stop"));
			this.AddFixedChild(this.OnCompleteStorylet = new AssignmentOnSystemStorylet("Storylet On Complete", "Complete"));
		}

		protected override void OnRefsUpdated()
		{
			base.OnRefsUpdated();

			if (this.ValidityContextWrapper._Context.NumChildren > 0)
			{
				// Index 1 because the base's PlayerHouse element holds index 0.
				this.TargetSystem = this.ValidityContextWrapper._Context.GetChild(1) as RelatedStarSystem;
			}
		}

		public bool IsValidUnassigned(StarSystem targetSystem)
		{
			// Bound before the base check, which resets the whole validity context afterwards.
			this.TargetSystem.Entity = targetSystem;
			return base.IsValidUnassignedBase();
		}

		public bool CanTrigger(Character assignee, StarSystem targetSystem)
		{
			// The cast holds because AddStoryletsAndContext assigns system storylets to all three
			// fields; the same applies in Do, Stop and Complete.
			return ((AssignmentOnSystemStorylet)this.OnStartStorylet)
				.HasMandatory(assignee, targetSystem, false);
		}

		public void Do(Character assignee, StarSystem targetSystem)
		{
			((AssignmentOnSystemStorylet)this.OnStartStorylet)
				.Do(assignee, targetSystem);
		}

		public void Stop(Character assignee, StarSystem targetSystem)
		{
			((AssignmentOnSystemStorylet)this.OnStopStorylet)
				.Do(assignee, targetSystem);
		}

		public void Complete(Character assignee, StarSystem targetSystem)
		{
			((AssignmentOnSystemStorylet)this.OnCompleteStorylet)
				.Do(assignee, targetSystem);
		}

		public void AppendEffectDescription(LazyText text, StarSystem targetSystem)
		{
			// The system is passed as Target, so the parsed text can use {Target}.
			base.AppendEffectDescriptionBase(text, targetSystem);
		}
	}
}
