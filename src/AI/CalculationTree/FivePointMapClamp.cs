/*
 * Builds a clamped five-point mapping node whose ten breakpoints live in named CalcParam objects
 * rather than plain floats. The constructor creates and seeds them and registers them through
 * AddParams. GetValue copies their current values into fresh arrays and passes them, with the
 * child's value, to ExtraMath.LinearMapClamp.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.AI.CalculationTree {
	/// <summary>
	/// Piecewise-linear map through five points, clamped, done by ExtraMath.LinearMapClamp. The
	/// points must increase.
	/// </summary>
	class FivePointMapClamp : CalculationNode {
		/// <summary>
		/// Index i holds the parameter named RangeBase plus i, and RangeTargetList pairs with it
		/// index by index.
		/// </summary>
		readonly CalcParam[] RangeBaseList = new CalcParam[5];
		readonly CalcParam[] RangeTargetList = new CalcParam[5];

		public FivePointMapClamp(ICalculationNode baseCalculation, float r0, float r1, float r2, float r3, float r4, float t0, float t1, float t2, float t3, float t4) : base(baseCalculation) {
			float[] r = { r0, r1, r2, r3, r4 };
			float[] t = { t0, t1, t2, t3, t4 };
			for(int i = 0; i < 5; i++) {
				RangeBaseList[i] = new CalcParam("RangeBase" + i);
				RangeBaseList[i].Value = r[i];
				RangeTargetList[i] = new CalcParam("RangeTarget" + i);
				RangeTargetList[i].Value = t[i];
			}
			AddParams(RangeBaseList);
			AddParams(RangeTargetList);
		}

		/// <summary>
		/// The arrays are rebuilt on every call, so a parameter Value changed after construction is
		/// used at the next evaluation.
		/// </summary>
		public override float GetValue(Dictionary<string, object> context) {
			float[] r = new float[5];
			float[] t = new float[5];
			for(int i = 0; i < 5; i++) {
				r[i] = RangeBaseList[i].Value;
				t[i] = RangeTargetList[i].Value;
			}
			return ExtraMath.LinearMapClamp(BaseCalculation.GetValue(context), r, t);
		}
	}
}
