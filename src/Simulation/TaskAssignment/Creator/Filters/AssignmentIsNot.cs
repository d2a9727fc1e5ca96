/*
 * Specializes the generic IsNot filter for Assignment without adding members.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;
using Telmetra.StarDynasties.Engine.Creator;


namespace Telmetra.StarDynasties.Engine.Simulation.TaskAssignment.Creator.Filters
{
    internal class AssignmentIsNot : IsNot<Assignment>
    {
    }
}
