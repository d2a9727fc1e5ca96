/*
 * A fleet filter that passes only fleets whose IsAttacking flag is set, and reads as "the
 * attacking fleet" in story text.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;

namespace Telmetra.StarDynasties.Engine.Simulation.Combat.Creator
{
	internal class IsAttackingFleet : Filter<Simulation.Military.Fleet>
	{
		public override bool PassesFilter (Simulation.Military.Fleet fleet)
		{
			return fleet.IsAttacking;
		}
		
		public override string GetDescriptionScript ()
		{
			return "the attacking fleet";
		}
	}
}
