using System;
using System.Collections.Generic;

namespace Telmetra.StarDynasties.Engine.AI.CalculationTree {
	/// <summary>
	/// Same linear map as LinearMap, but the input is first clamped into the base range.
	/// </summary>
	class LinearMapClamp : CalculationNode {
		readonly CalcParam MinRangeBase = new CalcParam("MinRangeBase");
		readonly CalcParam MaxRangeBase = new CalcParam("MaxRangeBase");
		readonly CalcParam MinRangeTarget = new CalcParam("MinRangeTarget");
		readonly CalcParam MaxRangeTarget = new CalcParam("MaxRangeTarget");

		public LinearMapClamp(string name, ICalculationNode baseCalculation, float min, float max, float minTarget, float maxTarget) : base(name, baseCalculation) {
			MinRangeBase.Value = min;
			MaxRangeBase.Value = max;
			MinRangeTarget.Value = minTarget;
			MaxRangeTarget.Value = maxTarget;
			AddParams(new ICalculationParam[] { MinRangeBase, MaxRangeBase, MinRangeTarget, MaxRangeTarget });
		}

		public LinearMapClamp(ICalculationNode baseCalculation, float min, float max, float minTarget, float maxTarget) : this(null, baseCalculation, min, max, minTarget, maxTarget) { }

		public override float GetValue(Dictionary<string, object> context) {
			// Clamping keeps the output between the two targets, e.g. base 0..10 to 0..1 maps 15
			// to 1 and -3 to 0; a falling base range such as 1..-1 is clamped the same way.
			// Equal base bounds still divide by zero.
			float low = Math.Min(MinRangeBase.Value, MaxRangeBase.Value);
			float high = Math.Max(MinRangeBase.Value, MaxRangeBase.Value);
			return (Math.Min(high, Math.Max(low, BaseCalculation.GetValue(context))) - MinRangeBase.Value)
				* ((MaxRangeTarget.Value - MinRangeTarget.Value) / (MaxRangeBase.Value - MinRangeBase.Value)) + MinRangeTarget.Value;
		}
	}
}
