using System.Collections.Generic;

namespace Telmetra.StarDynasties.Engine.AI.CalculationTree {
	/// <summary>
	/// Returns x / (x + y), the first child's share of the first two children. Both zero gives 0
	/// instead of NaN; 3 and 1 give 0.75.
	/// </summary>
	class XonXPlusY : CalculationNode {
		public XonXPlusY(string name, params ICalculationNode[] childList) : base(name, childList) { }
		public XonXPlusY(params ICalculationNode[] childList) : this(null, childList) { }

		public override float GetValue(Dictionary<string, object> context) {
			float x = ChildList[0].GetValue(context);
			float y = ChildList[1].GetValue(context);
			if(x == 0 && y == 0) {
				return 0;
			}
			return x / (x + y);
		}
	}
}
