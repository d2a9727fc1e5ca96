/*
 * Offers a house the untargeted Quell Unrest assignment, adding no checks of its own before
 * building it, and gives the filter's fixed description text.
 */
using Telmetra.StarDynasties.Engine.Simulation.TaskAssignment.Creator;
using Telmetra.StarDynasties.Engine.Simulation.TaskAssignment;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Unrest
{
	internal class CanDoQuellUnrestAssignmentFilter : Telmetra.StarDynasties.Engine.Simulation.TaskAssignment.Creator.Filters.CanDoAssignmentFilter<QuellUnrestAssignmentFactory>
	{
		protected override Assignment GetValidAssignment( House house )
		{ return QuellUnrestAssignment.Get( Game, Factory, house ); }

		public override string GetDescriptionScript()
		{
			return "assignable to: Quell Unrest";
		}
	}
}
