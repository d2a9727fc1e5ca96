/*
 * Turns a faction's TaxLevel into a score from 0 to 1 for AI calculation trees, reading the
 * faction under a configurable context key, "Actor" by default.
 */
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.EconomySys;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using System.Collections.Generic;

namespace Telmetra.StarDynasties.Engine.Simulation.EconomySys.AI.Calculations
{
	internal class TaxLevelCalc
		: CalculationNode
	{
		private readonly string FactionMKey;

		public TaxLevelCalc(Game game, string factionMKey = "Actor")
			: base ()
		{
			FactionMKey = factionMKey;
		}

		public override float GetValue (Dictionary<string, object> context)
		{
			var f = context.GetFaction (FactionMKey);
			// With no faction under the key the score is 0; otherwise the enum's int value is
			// halved, so 1 gives 0.5 and 2 gives 1.
			if (f == null)
				return 0f;
			// assuming there are only three levels from 0f to 2f
			return ((int)f.Get<FactionEconomy> ().TaxLevel) / 2f;
		}
	}
}
