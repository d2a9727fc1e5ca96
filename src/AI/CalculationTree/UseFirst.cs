/*
 * Returns only the first child's value; any later children are kept but never evaluated.
 */
using System.Collections.Generic;

namespace Telmetra.StarDynasties.Engine.AI.CalculationTree {
	class UseFirst : CalculationNode {
		public UseFirst(params ICalculationNode[] childList) : base(childList) { }

		public override float GetValue(Dictionary<string, object> context) {
			return ChildList[0].GetValue(context);
		}
	}
}
