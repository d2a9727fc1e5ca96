using System.Collections.Generic;

namespace Telmetra.StarDynasties.Engine.AI.CalculationTree {
	/// <summary>
	/// First child's value over the second's; a zero denominator gives 0.
	/// </summary>
	class Divide : CalculationNode {
		public Divide(ICalculationNode numerator, ICalculationNode denominator) : base(numerator, denominator) { }

		public override float GetValue(Dictionary<string, object> context) {
			float denominator = ChildList[1].GetValue(context);
			if(denominator == 0) {
				return 0;
			}
			return ChildList[0].GetValue(context) / denominator;
		}
	}
}
