/*
 * Story effect that changes a linked assignment's remaining time by an editor-set amount, which
 * the node limits to between -1000 and 1000. Do resolves the link and does nothing when it yields
 * no assignment. Otherwise it passes the negated, truncated amount to ModifySunkDurationCost.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.TaskAssignment.Creator.Effects
{
	using Telmetra.StarDynasties.Engine.Creator;
	using Telmetra.StarDynasties.Engine.Creator.Story;
	using Telmetra.StarDynasties.Engine.Creator.Story.Context;
	using Telmetra.StarDynasties.Engine.Creator.Story.Effects;

	internal class ModifyAssignmentDurationEffect : StoryNodeEffect
	{
		private readonly Link<Assignment> AssignmentLink;

		// The amount the progress on the assignment is modified by
		private readonly StoryNumberNode Amount;

		public ModifyAssignmentDurationEffect()
			: base()
		{
			this.AddFixedChild(this.AssignmentLink = new Link<Assignment>(null, false));
			this.AddFixedChild(this.Amount = new StoryNumberNode(
				"Duration",
				"Use negative numbers to shorten the remaining duration of the assignment",
				0,
				-1000,
				1000));
		}

		public override void Do(EventUpdate update, Decision decision)
		{
			Assignment assignment = this.AssignmentLink.Get();
			if (assignment == null)
			{
				return;
			}

			// Negated so that a negative Duration, the help text's shortening case, becomes a
			// positive sunk cost. For example, -20 becomes 20, while 7.9 truncates to 7 and is
			// passed as -7.
			assignment.ModifySunkDurationCost(-(int)this.Amount.GetValue());
		}

		public override string GetDescriptionScript()
		{
			return null;
		}
	}
}
