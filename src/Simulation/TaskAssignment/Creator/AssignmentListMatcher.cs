/*
 * Specialises the generic list matcher for assignments and adds no behaviour of its own.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.TaskAssignment.Creator
{
	using Telmetra.StarDynasties.Engine.Creator.Story.Context.Elements;

	internal class AssignmentListMatcher : ListMatcher<Assignment>
	{
	}
}
