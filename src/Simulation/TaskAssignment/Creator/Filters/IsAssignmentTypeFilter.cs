/*
 * Story filter that passes when an assignment's runtime type is the one picked in an
 * AssignmentTypeSelection child.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;
using Telmetra.StarDynasties.Engine.Creator;

namespace Telmetra.StarDynasties.Engine.Simulation.TaskAssignment.Creator.Filters
{
    /// <summary>
    /// Filter that returns true if the assignment is of the specified type
    /// </summary>
    internal class IsAssignmentTypeFilter : ComplexFilter<Assignment>
    {
        private readonly AssignmentTypeSelection Selector;

        public IsAssignmentTypeFilter()
            : base(null,null)
        {
            AddFixedChild(Selector = new AssignmentTypeSelection());
        }

        public override bool PassesFilter(Assignment ment)
        {
            // Uses exact type equality, so an instance of a subclass of the selected type does not
            // pass.
            return ment.GetType() == Selector.GetAssignmentType();
        }

        public override string GetDescriptionScript()
        {
            return "of a particular type";
        }
    }
}
