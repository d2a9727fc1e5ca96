/*
 * Adds a bias to the sum of its inputs, scales the total by SumMultiplier and passes it through
 * ExtraMath.Sigmoid. Results closer than RoundAt to 0 or 1 are snapped to that end. The inputs
 * live in one inner Sum held as the only child, which AddChildNode and Remove rely on when they
 * cast ChildList[0] to Sum.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Utility;
using Telmetra.StarDynasties.Engine.Diagnostics;

namespace Telmetra.StarDynasties.Engine.AI.CalculationTree {
	class SigmoidOfSum : CalculationNode {
		CalcParam SumMultiplier, RoundAt;

		public SigmoidOfSum(string name, float bias, float sumMultiplier, float roundAt, params ICalculationNode[] inputList) : base(name) {
			// The bias becomes a ConstantValue appended after the inputs inside that inner Sum.
			ChildList.Add(new Sum(bias, inputList));
			AddParams(SumMultiplier = new CalcParam("Sum Multiplier"));
			SumMultiplier.Value = sumMultiplier;
			AddParams(RoundAt = new CalcParam("Round At"));
			RoundAt.Value = roundAt;
		}

		public SigmoidOfSum(string name, float bias, float sumMultiplier, params ICalculationNode[] inputList) : this(name, bias, sumMultiplier, 0, inputList) { }

		public SigmoidOfSum(string name, float bias, params ICalculationNode[] inputList) : this(name, bias, 1, inputList) { }

		public SigmoidOfSum(float bias, float multiplier, params ICalculationNode[] inputList) : this(null, bias, multiplier, inputList) { }

		public SigmoidOfSum(float bias, params ICalculationNode[] inputList) : this(bias, 1, inputList) { }

		/// <summary>
		/// With nothing but inputs, bias is 0, the multiplier 1 and RoundAt 0, so results between 0
		/// and 1 are left unsnapped.
		/// </summary>
		public SigmoidOfSum(params ICalculationNode[] inputList) : this(null, 0, 1, inputList) { }

		/// <summary>
		/// Inputs added or removed from outside go to the inner Sum.
		/// </summary>
		public override void AddChildNode(ICalculationNode child) {
			((Sum)ChildList[0]).AddChildNode(child);
		}

		public override void Remove(ICalculationNode child) {
			((Sum)ChildList[0]).Remove(child);
		}

		public override float GetValue(Dictionary<string, object> context) {
			float value = ExtraMath.Sigmoid(ChildList[0].GetValue(context) * SumMultiplier.Value);

			// Round the result if needed
			if(value < RoundAt.Value) {
				value = 0;
			}
			else if(value > 1 - RoundAt.Value) {
				value = 1;
			}

			return value;
		}
	}
}
