/*
 * Returns the smallest child value. The maxValue overloads add a constant child named Maximum that
 * caps the result; cap 1 with a child giving 3 yields 1.
 */
using System.Collections.Generic;
using System.Linq;

namespace Telmetra.StarDynasties.Engine.AI.CalculationTree {
	class Minimum : CalculationNode {
		public Minimum(string name, params ICalculationNode[] childList) : base(name, childList) { }
		public Minimum(string name, float maxValue, params ICalculationNode[] childList) : this(name, childList.Concat(new List<ICalculationNode> { new ConstantValue("Maximum", maxValue) }).ToArray()) { }
		public Minimum(params ICalculationNode[] childList) : this(null, childList) { }
		public Minimum(float maxValue, params ICalculationNode[] childList) : this(null, maxValue, childList) { }

		public override float GetValue(Dictionary<string, object> context) {
			// An empty child list makes Min throw.
			return ChildList.Min(n => n.GetValue(context));
		}
	}
}
