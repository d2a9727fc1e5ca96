using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Simulation.Core;

namespace Telmetra.StarDynasties.Engine.AI.CalculationTree {
	/// <summary>
	/// Number of jumps between the star systems of two context entries: a faction's capital, a
	/// character's or house's home system, or the system itself.
	/// </summary>
	class StepDistanceCalc : CalculationNode {
		readonly string FromKey;
		readonly string ToKey;

		public StepDistanceCalc(string fromKey, string toKey) : base("Step Distance " + fromKey + " -> " + toKey) {
			FromKey = fromKey;
			ToKey = toKey;
		}

		public override float GetValue(Dictionary<string, object> context) {
			return context.GetStarSystem(FromKey).GetStepDistance(context.GetStarSystem(ToKey));
		}
	}
}
