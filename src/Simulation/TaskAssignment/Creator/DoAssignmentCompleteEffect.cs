/*
 * Story effect that marks a linked assignment as complete when the decision runs. The assignment
 * comes from a single Link child. Do does nothing when the link yields no assignment, and the
 * description stays null until the link has a value.
 */
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Creator.Story.Effects;
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.Creator;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Memory;

namespace Telmetra.StarDynasties.Engine.Simulation.TaskAssignment.Creator
{
    /// <summary>
    /// This effect notifies the assignment that it is completed (e.g. when we give a character a trait and it has immediate effect).
    /// </summary>
    internal class DoAssignmentCompleteEffect : StoryNodeEffect
    {
        private readonly Link<Assignment> AssignmentLink;

        public DoAssignmentCompleteEffect()
            : base(null,null)
        {
            AddFixedChild(AssignmentLink = new Link<Assignment>(null));
        }


        public override void Do(EventUpdate update, Decision decision)
        {
            Assignment assignment = AssignmentLink.Get();
            if (assignment == null)
            {
                return;
            }

            // Do makes no check of turns left or validity of its own before calling Complete.
            assignment.Complete();
        }

        public override string GetDescriptionScript()
        {
            if (AssignmentLink.HasValue)
            {
                return "Complete the assignment: " + AssignmentLink.GetDescriptionScript();
            }
            return null;
        }
    }
}
