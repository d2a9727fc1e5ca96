/*
 * A fleet filter that passes fleets whose IsVictorious flag is set, and reads as "victorious" in
 * descriptions.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;

namespace Telmetra.StarDynasties.Engine.Simulation.Combat.Creator
{
	internal class IsVictoriousFleet : Filter<Simulation.Military.Fleet>
	{
		public override bool PassesFilter (Simulation.Military.Fleet fleet)
		{
			return fleet.IsVictorious;
		}
		
		public override string GetDescriptionScript ()
		{
			return "victorious";
		}
	}
}
