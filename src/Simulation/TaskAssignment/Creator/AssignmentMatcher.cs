/*
 * Specializes the generic Matcher for Assignment, with a parameterless constructor that passes
 * null for both base arguments and adds no other members.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Context.Elements;
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.Creator;
using Telmetra.StarDynasties.Engine.DomainComponentModel;

namespace Telmetra.StarDynasties.Engine.Simulation.TaskAssignment.Creator
{
    internal class AssignmentMatcher : Matcher<Assignment>
    {
        public AssignmentMatcher()
            : base(null,null)
        {
        }
    }
}
