/*
 * Multiplies the base child's value by itself, so the result is never negative; -3 gives 9.
 */
using System.Collections.Generic;

namespace Telmetra.StarDynasties.Engine.AI.CalculationTree {
	class Square : CalculationNode {
		public Square(string name, ICalculationNode baseCalculation) : base(name, baseCalculation) { }
		public Square(ICalculationNode baseCalculation) : this(null, baseCalculation) { }
		
		public override float GetValue(Dictionary<string, object> context) {
			float value = BaseCalculation.GetValue(context);
			return value * value;
		}
	}
}
