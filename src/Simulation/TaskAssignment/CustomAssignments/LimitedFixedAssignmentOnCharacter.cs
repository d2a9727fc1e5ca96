/*
 * Custom assignment aimed at a character. It adds a Target Character element at index 1 of the
 * validity context and assigns AssignmentOnCharacterStorylet instances for start, stop and
 * complete. IsValidUnassigned tests the validity context with only the target bound. CanTrigger
 * tests the start storylet's mandatory elements with assignee and target. Do, Stop and Complete
 * each run one storylet with both characters.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.TaskAssignment.CustomAssignments
{
	using Telmetra.StarDynasties.Engine.Creator.Story;
	using Telmetra.StarDynasties.Engine.Creator.Story.Context.Elements;
	using Text;

	internal class LimitedFixedAssignmentOnCharacter : LimitedFixedAssignmentBase
	{
		private RelatedCharacter TargetCharacter;

		protected override void AddStoryletsAndContext()
		{
			this.TargetCharacter = new RelatedCharacter(variableName: "Target Character");
			this.ValidityContextWrapper._Context.AddNonRemovableChild(this.TargetCharacter);

			this.AddFixedChild(this.OnStartStorylet = new AssignmentOnCharacterStorylet("Storylet On Start", "Start"));
			this.AddFixedChild(this.OnStopStorylet = new AssignmentOnCharacterStorylet("Storylet On Stop", "Stop"));
			this.AddFixedChild(this.OnCompleteStorylet = new AssignmentOnCharacterStorylet("Storylet On Complete", "Complete"));
		}

		protected override void OnRefsUpdated()
		{
			base.OnRefsUpdated();

			if (this.ValidityContextWrapper._Context.NumChildren > 0)
			{
				// Index 1 because the base's PlayerHouse element holds index 0.
				this.TargetCharacter = this.ValidityContextWrapper._Context.GetChild(1) as RelatedCharacter;
			}
		}

		public bool IsValidUnassigned(Character targetCharacter)
		{
			// Bound before the base check, which resets the whole validity context afterwards.
			this.TargetCharacter.Entity = targetCharacter;
			return base.IsValidUnassignedBase();
		}

		public bool CanTrigger(Character assignee, Character targetCharacter)
		{
			// The cast holds because AddStoryletsAndContext assigns character storylets to all
			// three fields; the same applies in Do, Stop and Complete.
			return ((AssignmentOnCharacterStorylet)this.OnStartStorylet)
				.HasMandatory(assignee, targetCharacter, false);
		}

		public void Do(Character assignee, Character targetCharacter)
		{
			((AssignmentOnCharacterStorylet)this.OnStartStorylet)
				.Do(assignee, targetCharacter);
		}

		public void Stop(Character assignee, Character targetCharacter)
		{
			((AssignmentOnCharacterStorylet)this.OnStopStorylet)
				.Do(assignee, targetCharacter);
		}

		public void Complete(Character assignee, Character targetCharacter)
		{
			((AssignmentOnCharacterStorylet)this.OnCompleteStorylet)
				.Do(assignee, targetCharacter);
		}

		public void AppendEffectDescription(LazyText text, Character targetCharacter)
		{
			// The character is passed as Target, so the parsed text can use {Target}.
			base.AppendEffectDescriptionBase(text, targetCharacter);
		}
	}
}
