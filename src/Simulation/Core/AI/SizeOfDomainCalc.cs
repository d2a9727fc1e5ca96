/*
 * Counts star systems for the faction stored in the context under the given key. A master faction
 * counts its whole league, and any other faction counts only its own systems.
 */
#region

using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.Text;

#endregion

namespace Telmetra.StarDynasties.Engine.Simulation.Core.AI {
	internal class SizeOfDomainCalc : CalculationNode {
		private readonly CoreDom CoreDom;
		private readonly string FactionMKey;

		public SizeOfDomainCalc(Game game, string factionMKey = "Actor") : base(game) {
			CoreDom = Game.Domains.Get<CoreDom>();
			FactionMKey = factionMKey;
		}

		public override LazyText GetName(Dictionary<string, object> context) {
			// The label shows the context key, not the faction's name.
			return LazyText.Get("Num Systems in domain of " + FactionMKey);
		}

		public override float GetValue(Dictionary<string, object> context) {
			Faction faction = context.GetFaction(FactionMKey);

			// For example, a master faction whose league holds factions with 3 and 5 systems gives
			// 8, while a non-master faction with 3 systems gives 3.
			if( faction.IsMasterFaction() )
				return faction.League.FactionList.Sum(f => f.SystemList.Count());
			else
				return faction.SystemList.Count();
		}
	}
}
