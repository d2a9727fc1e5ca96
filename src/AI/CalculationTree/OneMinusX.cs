/*
 * Returns one minus the child's value, so 0.3 becomes 0.7 and values above 1 become negative.
 */
using System.Collections.Generic;

namespace Telmetra.StarDynasties.Engine.AI.CalculationTree {
	class OneMinusX : CalculationNode {
		public OneMinusX(string name, ICalculationNode baseCalculation) : base(name, baseCalculation) { }
		public OneMinusX(ICalculationNode baseCalculation) : this(null, baseCalculation) { }
		
		public override float GetValue(Dictionary<string, object> context) {
			return 1 - BaseCalculation.GetValue(context);
		}
	}
}
