/*
 * Specialises the generic passed matcher for assignments and adds no behaviour of its own.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.TaskAssignment.Creator
{
	using Telmetra.StarDynasties.Engine.Creator.Story.Context.Elements;

	internal class PassedAssignmentMatcher : PassedMatcher<Assignment>
	{
	}
}
