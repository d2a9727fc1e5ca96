/*
 * Turns the sum of its children into a value between 1 and 0. A sum at or below zero gives 1, and
 * a sum at or above ZeroAt gives 0. In between, the result falls as ZeroAt / (ZeroAt + (MaxMTTH -
 * 1) * sum).
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Diagnostics;

namespace Telmetra.StarDynasties.Engine.AI.CalculationTree {
	class MostlyDeterministic : CalculationNode {
		public const float DefaultZeroAt = 1f;
		public const float DefaultMaxMTTH = 20f;

		/// <summary>
		/// Both are created and passed to AddParams in the constructor, which asserts ZeroAt is
		/// positive and MaxMTTH is at least 1.
		/// </summary>
		CalcParam MaxMTTH, ZeroAt;

		public MostlyDeterministic(string name, float zeroAt, float maxMTTH, params ICalculationNode[] childList) : base(name, childList) {
			Error.Assert(zeroAt > 0);
			Error.Assert(maxMTTH >= 1);
			Error.Assert(childList.Length > 0);

			MaxMTTH = new CalcParam("Max MTTH");
			MaxMTTH.Value = maxMTTH;
			ZeroAt = new CalcParam("Zero At");
			ZeroAt.Value = zeroAt;
			AddParams(new ICalculationParam[] { ZeroAt, MaxMTTH });
		}

		public MostlyDeterministic(float zeroAt, float maxMTTH, params ICalculationNode[] childList) : this(null, zeroAt, maxMTTH, childList) { }
		public MostlyDeterministic(string name, float zeroAt, params ICalculationNode[] childList) : this(name, zeroAt, DefaultMaxMTTH, childList) { }
		public MostlyDeterministic(float zeroAt, params ICalculationNode[] childList) : this(null, zeroAt, DefaultMaxMTTH, childList) { }
		public MostlyDeterministic(string name, params ICalculationNode[] childList) : this(name, DefaultZeroAt, DefaultMaxMTTH, childList) { }
		public MostlyDeterministic(params ICalculationNode[] childList) : this(null, DefaultZeroAt, DefaultMaxMTTH, childList) { }

		public override float GetValue(Dictionary<string, object> context) {
			float sum = 0;
			for(int i = 0; i < ChildList.Count; i++) {
				sum += ChildList[i].GetValue(context);
			}
			if(sum <= 0) {
				return 1;
			}
			else if(sum >= ZeroAt.Value) {
				return 0;
			}
			// Example: ZeroAt 1, MaxMTTH 20 and sum 0.5 give 1 / (1 + 19 * 0.5) = 1 / 10.5, about
			// 0.095. As sum nears ZeroAt the formula approaches 1 / MaxMTTH (0.05 here), then
			// drops to 0 at ZeroAt.
			return ZeroAt.Value / (ZeroAt.Value + (MaxMTTH.Value - 1) * sum);
		}
	}
}
