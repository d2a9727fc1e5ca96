/*
 * Story filter that passes when an assignment targets the house given by OtherLink.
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
    internal class IsTargettingHouseFilter : FilterOnRelationship<Assignment, House>
    {
        public IsTargettingHouseFilter()
            : base("House")
        {
        }

        public override bool PassesFilter(Assignment assignment)
        {
            var other = OtherLink.Get();
            // When OtherLink yields no house, every assignment fails.
            if (other == null)
            {
                return false;
            }
            var impl = assignment as AssignmentOnHouse;
            // Only AssignmentOnHouse has a target house, so other assignment types fail; the match
            // compares TargetHouse with ==.
            return (impl != null && impl.TargetHouse == other);
        }

        public override string GetDescriptionScript()
        {
            // Without a linked house there is no description.
            if (OtherLink.HasValue)
            {
                return "targetting " + OtherLink.GetDescriptionScript();
            }
            return null;
        }
    }
}
