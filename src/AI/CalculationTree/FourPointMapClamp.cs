/*
 * Clamped four-point mapping node whose breakpoints are held as eight named CalcParam fields. The
 * constructor writes each argument into its field and registers the eight with AddParams, bases 0
 * to 3 and then targets 0 to 3. GetValue reads them afresh on every call and forwards them, with
 * the child's value, to ExtraMath.LinearMapClamp.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.AI.CalculationTree {
	/// <summary>
	/// Piecewise-linear map through four points, clamped, done by ExtraMath.LinearMapClamp. The
	/// points must increase.
	/// </summary>
	class FourPointMapClamp : CalculationNode {
		readonly CalcParam RangeBase0 = new CalcParam("RangeBase0");
		readonly CalcParam RangeBase1 = new CalcParam("RangeBase1");
		readonly CalcParam RangeBase2 = new CalcParam("RangeBase2");
		readonly CalcParam RangeBase3 = new CalcParam("RangeBase3");
		readonly CalcParam RangeTarget0 = new CalcParam("RangeTarget0");
		readonly CalcParam RangeTarget1 = new CalcParam("RangeTarget1");
		readonly CalcParam RangeTarget2 = new CalcParam("RangeTarget2");
		readonly CalcParam RangeTarget3 = new CalcParam("RangeTarget3");

		/// <summary>
		/// Base r0 pairs with target t0, r1 with t1, and so on, so reordering the arguments changes
		/// which output each breakpoint maps to.
		/// </summary>
		public FourPointMapClamp(ICalculationNode baseCalculation, float r0, float r1, float r2, float r3, float t0, float t1, float t2, float t3) : base(baseCalculation) {
			RangeBase0.Value = r0;
			RangeBase1.Value = r1;
			RangeBase2.Value = r2;
			RangeBase3.Value = r3;
			RangeTarget0.Value = t0;
			RangeTarget1.Value = t1;
			RangeTarget2.Value = t2;
			RangeTarget3.Value = t3;
			AddParams(new ICalculationParam[] { RangeBase0, RangeBase1, RangeBase2, RangeBase3, RangeTarget0, RangeTarget1, RangeTarget2, RangeTarget3 });
		}

		/// <summary>
		/// The current parameter values are read at each call, so edits made after construction are
		/// seen immediately.
		/// </summary>
		public override float GetValue(Dictionary<string, object> context) {
			return ExtraMath.LinearMapClamp(BaseCalculation.GetValue(context), RangeBase0.Value, RangeBase1.Value, RangeBase2.Value, RangeBase3.Value, RangeTarget0.Value, RangeTarget1.Value, RangeTarget2.Value, RangeTarget3.Value);
		}
	}
}
