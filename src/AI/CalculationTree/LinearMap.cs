/*
 * Rescales the child's value linearly so that MinRangeBase maps to MinRangeTarget and MaxRangeBase
 * maps to MaxRangeTarget, with no clamping.
 */
using System.Collections.Generic;

namespace Telmetra.StarDynasties.Engine.AI.CalculationTree {
	class LinearMap : CalculationNode {
		readonly CalcParam MinRangeBase = new CalcParam("MinRangeBase");
		readonly CalcParam MaxRangeBase = new CalcParam("MaxRangeBase");
		readonly CalcParam MinRangeTarget = new CalcParam("MinRangeTarget");
		readonly CalcParam MaxRangeTarget = new CalcParam("MaxRangeTarget");

		public LinearMap(string name, ICalculationNode baseCalculation, float min, float max, float minTarget, float maxTarget) : base(name, baseCalculation) {
			MinRangeBase.Value = min;
			MaxRangeBase.Value = max;
			MinRangeTarget.Value = minTarget;
			MaxRangeTarget.Value = maxTarget;
			AddParams(new ICalculationParam[] { MinRangeBase, MaxRangeBase, MinRangeTarget, MaxRangeTarget });
		}

		public LinearMap(ICalculationNode baseCalculation, float min, float max, float minTarget, float maxTarget) : this(null, baseCalculation, min, max, minTarget, maxTarget) { }

		public override float GetValue(Dictionary<string, object> context) {
			// Example: base range 0..10 and target 0..1 turn 5 into 0.5 and 15 into 1.5, because
			// values outside the base range extrapolate. Equal base bounds divide by zero.
			return (BaseCalculation.GetValue(context) - MinRangeBase.Value)
				* ((MaxRangeTarget.Value - MinRangeTarget.Value) / (MaxRangeBase.Value - MinRangeBase.Value)) + MinRangeTarget.Value;
		}
	}
}
