/*
 * Tree check that passes when the context holds a non-null "Spouse" entry. The key must be
 * present, because the dictionary indexer throws on a missing key.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.AI.ActionTree;

namespace Telmetra.StarDynasties.Engine.Simulation.Marriage.AI {
	internal class HasSpouseCheck : CheckNode {
		public HasSpouseCheck(Game game) : base(game, null) {
		}

		protected override bool IsTrue(Dictionary<string, object> context) {
			return context["Spouse"] != null;
		}
	}
}
