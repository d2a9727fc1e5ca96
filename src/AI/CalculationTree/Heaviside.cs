using System.Collections.Generic;

namespace Telmetra.StarDynasties.Engine.AI.CalculationTree {
	/// <summary>
	/// Step function: 1 when the child's value is above 0, otherwise 0.
	/// </summary>
	class Heaviside : CalculationNode {
		public Heaviside(ICalculationNode baseCalculation) : base(baseCalculation) { }

		public override float GetValue(Dictionary<string, object> context) {
			return BaseCalculation.GetValue(context) > 0 ? 1 : 0;
		}
	}
}
