/*
 * Sums the children and treats PowerBase raised to that sum as a mean time. It returns the
 * reciprocal of that time as a probability, returning 1 when the time is at most 1 and 0 once it
 * exceeds NeverAt.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Telmetra.StarDynasties.Engine.AI.CalculationTree {
	class ProbFromPowerSum : CalculationNode {
		readonly CalcParam NeverAt = new CalcParam("NeverAt");
		readonly CalcParam PowerBase = new CalcParam("PowerBase");

		public ProbFromPowerSum(Game game, float neverAt, float powerBase, params ICalculationNode[] childList) : base(game, childList) {
			NeverAt.Value = neverAt;
			PowerBase.Value = powerBase;
		}

		public override float GetValue(Dictionary<string, object> context) {
			float sum = 0;
			for(int i = 0; i < ChildList.Count; i++) {
				sum += ChildList[i].GetValue(context);
			}
			// Example: PowerBase 2 and sum 3 give 8, so the result is 0.125 unless NeverAt is
			// below 8.
			float mtth = (float)Math.Pow(PowerBase.Value, sum);
			if(mtth <= 1) {
				return 1;
			}
			else if(mtth > NeverAt.Value) {
				return 0;
			}
			return Math.Min(1, 1 / mtth);
		}
	}
}
