/*
 * Counts only the systems listed on the faction stored in the context under the given key. Unlike
 * the domain count, it never adds league members, even for a master faction.
 */
#region

using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.Text;

#endregion

namespace Telmetra.StarDynasties.Engine.Simulation.Core.AI {
	internal class SizeOfFactionCalc : CalculationNode {
		private readonly string FactionMKey;
		public SizeOfFactionCalc(string factionMKey = "Actor") : base() {
			FactionMKey = factionMKey;
		}

		public override LazyText GetName(Dictionary<string, object> context) {
			return LazyText.Get("Num Systems in " + FactionMKey);
		}

		/// <summary>
		/// The integer count is returned as a float, so a faction with 4 systems yields 4.0.
		/// </summary>
		public override float GetValue(Dictionary<string, object> context) {
			Faction faction = context.GetFaction(FactionMKey);

			return faction.SystemList.Count();
		}
	}
}
