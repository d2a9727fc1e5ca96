/*
 * Story effect that stops a linked assignment by calling Stop(false) on it, doing nothing when the
 * link yields no assignment.
 */
using Telmetra.StarDynasties.Engine.Creator;
using Telmetra.StarDynasties.Engine.Creator.Story.Effects;
using Telmetra.StarDynasties.Engine.Creator.Story.Context;

namespace Telmetra.StarDynasties.Engine.Simulation.TaskAssignment.Creator
{
    /// <summary>
    /// This effect stops the target assignment
    /// </summary>
    internal class DoAssignmentStopEffect : StoryNodeEffect
    {
        private readonly Link<Assignment> AssignmentLink;

        public DoAssignmentStopEffect()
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

            assignment.Stop(false);
        }

        public override string GetDescriptionScript()
        {
            // Unlike the other effects here, the description is built even when the link has no
            // value, so it always starts with 'Stop '.
            return "Stop " + AssignmentLink.GetDescriptionScript();
        }
    }
}
