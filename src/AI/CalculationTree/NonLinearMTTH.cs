/*
 * Maps one child value onto a growing time scale. Zero or the wrong sign gives 1, values at or
 * past NeverAt give float.MaxValue, and values in between follow a power curve that passes through
 * PivotMTTH at Pivot. Sign selects whether the curve works on positive or negative inputs. The
 * constructor asserts that Pivot and NeverAt share that sign and that NeverAt lies farther from
 * zero.
 */
using System;
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Diagnostics;

namespace Telmetra.StarDynasties.Engine.AI.CalculationTree {
	class NonLinearMTTH : CalculationNode {
		CalcParam Pivot, PivotMTTH, NeverAt;
		BoolCalcParam Sign;

		public NonLinearMTTH(string name, float pivot, float pivotMTTH, float neverAt, bool sign, ICalculationNode baseValue) : base(name, baseValue) {
			Error.Assert(pivot != 0 && (Math.Sign(pivot) > 0) == sign);
			Error.Assert(pivotMTTH > 1);
			Error.Assert(Math.Sign(pivot) == Math.Sign(neverAt) && Math.Abs(neverAt) > Math.Abs(pivot));
			Error.Assert(baseValue != null);
			Pivot = new CalcParam("Pivot");
			Pivot.Value = pivot;
			PivotMTTH = new CalcParam("Pivot MTTH");
			PivotMTTH.Value = pivotMTTH;
			NeverAt = new CalcParam("Never At");
			NeverAt.Value = neverAt;
			Sign = new BoolCalcParam("Sign", sign);
			AddParams(new ICalculationParam[] { Pivot, PivotMTTH, NeverAt, Sign });
		}
		public NonLinearMTTH(float pivot, float pivotMTTH, float neverAt, bool sign, ICalculationNode baseValue) : this(null, pivot, pivotMTTH, neverAt, sign, baseValue) { }
		public NonLinearMTTH(string name, float pivot, float pivotMTTH, float neverAt, ICalculationNode baseValue) : this(name, pivot, pivotMTTH, neverAt, true, baseValue) { }
		public NonLinearMTTH(float pivot, float pivotMTTH, float neverAt, ICalculationNode baseValue) : this(null, pivot, pivotMTTH, neverAt, true, baseValue) { }

		public override float GetValue(Dictionary<string, object> context) {
			float value = ChildList[0].GetValue(context);
			if(Sign.ValueAsBool) {
				if(value <= 0) {
					return 1;
				}
				else if(value >= NeverAt.Value) {
					return float.MaxValue;
				}
			}
			else {
				if(value >= 0) {
					return 1;
				}
				else if(value <= NeverAt.Value) {
					return float.MaxValue;
				}
			}
			// The actual formula
			return (float)Math.Pow((Sign.ValueAsBool ? 1 : -1) * value + 1, Math.Log(PivotMTTH.Value, Math.Abs(Pivot.Value) + 1));
		}
	}
}
