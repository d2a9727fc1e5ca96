/*
 * Adds up all child values starting from 0, so an empty child list yields 0. The float overload
 * appends a ConstantValue; constant 2 with children giving 1 and 3 yields 6.
 */
using System.Collections.Generic;
using System.Linq;

namespace Telmetra.StarDynasties.Engine.AI.CalculationTree {
	class Sum : CalculationNode {
		public Sum(string name, params ICalculationNode[] childList) : base(name, childList) { }
		public Sum(params ICalculationNode[] childList) : this(null, childList) { }
		public Sum(float constant, params ICalculationNode[] childList) : this(childList.Concat(new List<ICalculationNode> { new ConstantValue(constant) }).ToArray()) { }

		public override float GetValue(Dictionary<string, object> context) {
			float value = 0;
			for(int i = 0; i < ChildList.Count; i++) {
				value += ChildList[i].GetValue(context);
			}
			return value;
		}
	}
}
