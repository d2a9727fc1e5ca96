/*
 * A calculation-tree leaf that yields the InfrastructureLevel of the star system stored in the
 * context under a configurable key, "Actor" by default; ManageTaxLevel feeds it into both of its
 * tax heuristics.
 */
using Telmetra.StarDynasties.Engine.Simulation.Core;
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.EconomySys;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;

namespace Telmetra.StarDynasties.Engine.Simulation.EconomySys.AI.Calculations
{
	internal class InfrastructureLevelCalc
		: CalculationNode
	{
		private string StarSystemMKey;

		public InfrastructureLevelCalc(Game game, string starSystemMKey = "Actor")
			: base ()
		{
			StarSystemMKey = starSystemMKey;
		}

		public override LazyText GetName (Dictionary<string, object> context)
		{
			return LazyText.Get ("Infrastructure Level of ", context.GetStarSystem(StarSystemMKey));
		}

		public override float GetValue (Dictionary<string, object> context)
		{
			// The level comes back as a float, so a level of 3 gives 3f.
			return context.GetStarSystem (StarSystemMKey).Get<StarEconomy> ().InfrastructureLevel;
		}
	}
}
