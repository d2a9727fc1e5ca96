/*
 * Story filter that passes when an assignment targets the character given by OtherLink.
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
    internal class IsTargettingCharacterFilter : FilterOnRelationship<Assignment, Character>
    {
        public IsTargettingCharacterFilter()
            : base("Character")
        {
        }

        public override bool PassesFilter(Assignment assignment)
        {
            var other = OtherLink.Get();
            // When OtherLink yields no character, every assignment fails.
            if (other == null)
            {
                return false;
            }

            var impl = assignment as AssignmentOnCharacter;
            // Only AssignmentOnCharacter has a target character, so other assignment types fail;
            // the match compares TargetCharacter with ==.
            return (impl != null && impl.TargetCharacter == other);
        }

        public override string GetDescriptionScript()
        {
            // Without a linked character there is no description.
            if (OtherLink.HasValue)
            {
                return "targetting " + OtherLink.GetDescriptionScript();
            }
            return null;
        }
    }
}
