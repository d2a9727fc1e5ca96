using System.Collections.Generic;

namespace Telmetra.StarDynasties.Engine.AI.CalculationTree {
	/// <summary>
	/// Passes the child's value through unchanged; the comment is its name in the AI log.
	/// </summary>
	class CommentCalc : CalculationNode {
		public CommentCalc(string comment, ICalculationNode baseCalculation) : base(comment, baseCalculation) { }

		public override float GetValue(Dictionary<string, object> context) {
			return BaseCalculation.GetValue(context);
		}
	}
}
