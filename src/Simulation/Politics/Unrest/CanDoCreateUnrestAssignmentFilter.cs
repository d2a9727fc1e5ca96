/*
 * Decides whether a house may be given a Create Unrest assignment against a target star system,
 * and supplies the description text for that filter.
 */
using Telmetra.StarDynasties.Engine.Simulation.TaskAssignment.Creator;
using Telmetra.StarDynasties.Engine.Simulation.TaskAssignment;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Unrest
{
	internal class CanDoCreateUnrestAssignmentFilter : Telmetra.StarDynasties.Engine.Simulation.TaskAssignment.Creator.Filters.CanDoAssignmentFilter<CreateUnrestAssignmentFactory, StarSystem>
	{
		protected override Assignment GetValidAssignment( House house, StarSystem targetSystem )
		{
			// An assignment is built only for a non-null, populated system whose current ruler is
			// known to the house's current head; any other case returns null.
			if ( targetSystem!=null && targetSystem.IsPopulated() && house.GetCurrentHead().IsAwareOf(targetSystem.GetCurrentRuler()) )
			{ return CreateUnrestAssignment.Get( Game, Factory, house, targetSystem ); }
			else
			{ return null; }
		}

		public override string GetDescriptionScript()
		{
			return "assignable to: Create Unrest at " + TargetLink.GetDescriptionScript();
		}
	}
}
