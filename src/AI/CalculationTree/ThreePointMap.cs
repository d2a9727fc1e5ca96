/*
 * Maps the base child's value through ExtraMath.LinearMap, using three base points and three
 * target points. MinRangeBase, MidRangeBase and MaxRangeBase pair with the min, mid and max
 * targets in that order.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.AI.CalculationTree {
	class ThreePointMap : CalculationNode {
		readonly CalcParam MinRangeBase = new CalcParam("MinRangeBase");
		readonly CalcParam MidRangeBase = new CalcParam("MidRangeBase");
		readonly CalcParam MaxRangeBase = new CalcParam("MaxRangeBase");
		readonly CalcParam MinRangeTarget = new CalcParam("MinRangeTarget");
		readonly CalcParam MidRangeTarget = new CalcParam("MidRangeTarget");
		readonly CalcParam MaxRangeTarget = new CalcParam("MaxRangeTarget");

		public ThreePointMap(string name, ICalculationNode baseCalculation, float min, float mid, float max, float minTarget, float midTarget, float maxTarget) : base(name, baseCalculation) {
			BaseCalculation = baseCalculation;
			MinRangeBase.Value = min;
			MidRangeBase.Value = mid;
			MaxRangeBase.Value = max;
			MinRangeTarget.Value = minTarget;
			MidRangeTarget.Value = midTarget;
			MaxRangeTarget.Value = maxTarget;
			// The six parameters go to AddParams with the three base points first, then the three
			// targets, each in min, mid, max order.
			AddParams(new ICalculationParam[] { MinRangeBase, MidRangeBase, MaxRangeBase, MinRangeTarget, MidRangeTarget, MaxRangeTarget });
		}

		public ThreePointMap(ICalculationNode baseCalculation, float min, float mid, float max, float minTarget, float midTarget, float maxTarget) : this(null, baseCalculation, min, mid, max, minTarget, midTarget, maxTarget) { }

		public override float GetValue(Dictionary<string, object> context) {
			// The child is evaluated once per call and all six parameter values are read at that
			// moment, so a change to any of them takes effect on the next evaluation.
			return ExtraMath.LinearMap(BaseCalculation.GetValue(context), MinRangeBase.Value, MidRangeBase.Value, MaxRangeBase.Value, MinRangeTarget.Value, MidRangeTarget.Value, MaxRangeTarget.Value);
		}
	}
}
