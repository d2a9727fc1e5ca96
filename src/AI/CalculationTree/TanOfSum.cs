/*
 * Sums the children and returns the tangent of that total in radians, narrowed to float. Sums near
 * odd multiples of pi/2 give very large magnitudes.
 */
using System;
using System.Collections.Generic;

namespace Telmetra.StarDynasties.Engine.AI.CalculationTree {
	class TanOfSum : CalculationNode {
		public TanOfSum(string name, params ICalculationNode[] inputList) : base(name, inputList) { }
		public TanOfSum(params ICalculationNode[] inputList) : this(null, inputList) { }

		public override float GetValue(Dictionary<string, object> context) {
			float sum = 0;
			for(int i = 0; i < ChildList.Count; i++) {
				sum += ChildList[i].GetValue(context);
			}
			return (float)Math.Tan(sum);
		}
	}
}
