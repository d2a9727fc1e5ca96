/*
 * Story filter that passes when an assignment targets the star system given by OtherLink.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.Creator;
using Telmetra.StarDynasties.Engine.DomainComponentModel;

namespace Telmetra.StarDynasties.Engine.Simulation.TaskAssignment.Creator.Filters
{
    /// <summary>
    /// Filter that returns true if the target of the assignment matches the input.
    /// </summary>
    internal class IsTargettingSystem : FilterOnRelationship<Assignment, StarSystem>
    {
        public IsTargettingSystem()
            : base("Star System")
        {
        }

        public override bool PassesFilter(Assignment assignment)
        {
            var other = OtherLink.Get();
            // When OtherLink yields no system, every assignment fails.
            if (other == null)
            {
                return false;
            }
            var impl = assignment as AssignmentOnSystem;
            // Only AssignmentOnSystem has a target system, so other assignment types fail; the
            // match compares TargetSystem with ==.
            return (impl != null && impl.TargetSystem == other);
        }

        public override string GetDescriptionScript()
        {
            // Without a linked system there is no description.
            if (OtherLink.HasValue)
            {
                return "targetting " + OtherLink.GetDescriptionScript();
            }
            return null;
        }
    }
}
