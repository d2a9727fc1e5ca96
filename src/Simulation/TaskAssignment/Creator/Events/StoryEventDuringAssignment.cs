/*
 * Character-related story event that also carries an assignment. The constructor appends an
 * Assignment element to the context after whatever the base constructor adds, and OnRefsUpdated
 * re-reads it from index 1 after loading. Do and DoDebug bind the given assignment into that
 * element first, then run the base character event, so the assignment is already set when the
 * context is evaluated.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.TaskAssignment.Creator.Events
{
	using Telmetra.StarDynasties.Engine.Creator;
	using Telmetra.StarDynasties.Engine.Creator.Story.Events;

	[HideFromEditor]
	internal class StoryEventDuringAssignment : StoryEventRelatedToCharacterBase, IParamedStoryEvent<Character, Assignment>
	{
		private RelatedAssignment RelatedAssignment;

		public StoryEventDuringAssignment()
			: base(false, "Assignee")
		{
			this.HelpInfo = "This story has a chance to trigger every turn that an assignment is active";

			this.RelatedAssignment = new RelatedAssignment("Assignment", variableName: "Assignment");
			this.StoryNodeContext.AddNonRemovableChild(this.RelatedAssignment);
		}

		protected override void OnRefsUpdated()
		{
			base.OnRefsUpdated();

			if (this.StoryNodeContext.NumChildren > 0)
			{
				this.RelatedAssignment = this.StoryNodeContext.GetChild(1) as RelatedAssignment;
			}
		}

		public void Do(Character targetCharacter, Assignment assignment)
		{
			this.RelatedAssignment.Entity = assignment;
			this.Do(targetCharacter);
		}

		public void DoDebug(Character targetCharacter, Assignment assignment)
		{
			this.RelatedAssignment.Entity = assignment;
			this.DoDebug(targetCharacter);
		}
	}
}
