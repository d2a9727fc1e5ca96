/*
 * Passes only assignments whose IsCovert flag is set; its description text is looked up by a
 * parameter key.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.TaskAssignment.Creator.Filters
{
	using Telmetra.StarDynasties.Engine.Creator;
	using Telmetra.StarDynasties.Engine.Creator.Story.Filter;

	internal class IsCovertAssignmentFilter : Filter<Assignment>
	{
		public override bool PassesFilter(Assignment assignment)
		{
			return assignment.IsCovert;
		}

		public override string GetDescriptionScript()
		{
			return Parameters.GetString("Prediction.Filter.IsCovertAssignment");
		}
	}
}
