/*
 * Specializes the OR filter for Assignment, shown to designers under the readable name in its
 * attribute.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;
using Telmetra.StarDynasties.Engine.Creator;

namespace Telmetra.StarDynasties.Engine.Simulation.TaskAssignment.Creator.Filters
{
    [UseReadableName("Are Any True For Assignment (OR)")]
    internal class AssignmentOrFilter : OrFilter<Assignment>
    {
        public AssignmentOrFilter()
            : base()
        {
        }
    }
}
