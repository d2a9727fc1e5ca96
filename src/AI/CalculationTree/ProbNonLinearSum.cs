/*
 * Builds a NonLinearMTTH over a Sum of the given children and holds it as its only child. Each
 * evaluation converts that node's mean time into a probability through Probability.FromMTTH.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.AI.CalculationTree {
	class ProbNonLinearSum : CalculationNode {
		/// <summary>
		/// The name goes to this node only; the inner NonLinearMTTH and Sum are built unnamed. The
		/// shorter overloads set sign to true.
		/// </summary>
		public ProbNonLinearSum(string name, float pivot, float pivotMTTH, float neverAt, bool sign, params ICalculationNode[] childList) : base(name, new NonLinearMTTH(pivot, pivotMTTH, neverAt, sign, new Sum(childList))) { }
		public ProbNonLinearSum(float pivot, float pivotMTTH, float neverAt, bool sign, params ICalculationNode[] childList) : this(null, pivot, pivotMTTH, neverAt, sign, childList) { }
		public ProbNonLinearSum(string name, float pivot, float pivotMTTH, float neverAt, params ICalculationNode[] childList) : this(name, pivot, pivotMTTH, neverAt, true, childList) { }
		public ProbNonLinearSum(float pivot, float pivotMTTH, float neverAt, params ICalculationNode[] childList) : this(null, pivot, pivotMTTH, neverAt, true, childList) { }

		public override float GetValue(Dictionary<string, object> context) {
			return Probability.FromMTTH(ChildList[0].GetValue(context));
		}
	}
}
