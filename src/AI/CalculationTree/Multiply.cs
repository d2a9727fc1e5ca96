/*
 * Multiplies all child values together starting from 1, so an empty child list yields 1. The
 * scalar overloads append a ConstantValue factor; scalar 0.5 with a child giving 4 yields 2.
 */
using System.Collections.Generic;
using System.Linq;

namespace Telmetra.StarDynasties.Engine.AI.CalculationTree {
	class Multiply : CalculationNode {
		public Multiply(string name, params ICalculationNode[] childList) : base(name, childList) { }
		public Multiply(string name, float scalar, params ICalculationNode[] childList) : this(name, childList.Concat(new List<ICalculationNode> { new ConstantValue(scalar) }).ToArray()) { }
		public Multiply(params ICalculationNode[] childList) : this(null, childList) { }
		public Multiply(float scalar, params ICalculationNode[] childList) : this(null, scalar, childList) { }

		public override float GetValue(Dictionary<string, object> context) {
			float result = 1;
			for(int i = 0; i < ChildList.Count; i++) {
				result *= ChildList[i].GetValue(context);
			}
			return result;
		}
	}
}
