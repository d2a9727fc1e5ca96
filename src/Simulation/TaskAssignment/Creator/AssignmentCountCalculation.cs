/*
 * Specialises the generic matcher count calculation for assignments, listed in the editor under a
 * readable name.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.TaskAssignment.Creator
{
	using Telmetra.StarDynasties.Engine.Creator;
	using Telmetra.StarDynasties.Engine.Creator.Story.Calculation;

	[UseReadableName("Matcher - Assignment Count")]
	internal class AssignmentCountCalculation : MatcherCountCalculation<Assignment>
	{
	}
}
