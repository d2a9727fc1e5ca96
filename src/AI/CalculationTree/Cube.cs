using System.Collections.Generic;

namespace Telmetra.StarDynasties.Engine.AI.CalculationTree {
	/// <summary>
	/// Child's value cubed; the sign is kept.
	/// </summary>
	class Cube : CalculationNode {
		public Cube(ICalculationNode baseCalculation) : base(baseCalculation) { }

		public override float GetValue(Dictionary<string, object> context) {
			float value = BaseCalculation.GetValue(context);
			return value * value * value;
		}
	}
}
