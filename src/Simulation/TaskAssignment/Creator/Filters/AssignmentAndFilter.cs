/*
 * Specializes the AND filter for Assignment, shown to designers under the readable name in its
 * attribute.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;
using Telmetra.StarDynasties.Engine.Creator;

namespace Telmetra.StarDynasties.Engine.Simulation.TaskAssignment.Creator.Filters
{
    [UseReadableName("Are All True For Assignment (AND)")]
    internal class AssignmentAndFilter : AndFilter<Assignment>
    {
        public AssignmentAndFilter()
            : base()
        {
        }
    }
}
