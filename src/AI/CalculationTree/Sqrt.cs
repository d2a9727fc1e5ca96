/*
 * Returns the square root of the base child's value, computed in double and narrowed to float, so
 * a negative input gives NaN. Several overloads default BaseCalculation to null, so it must be set
 * before GetValue.
 */
using System;
using System.Collections.Generic;

namespace Telmetra.StarDynasties.Engine.AI.CalculationTree {
	class Sqrt : CalculationNode {
		public Sqrt(Game game, string name, ICalculationNode baseCalculation = null) : base(game, name, baseCalculation) { }
		public Sqrt(Game game) : this(game, null, null) { }
		public Sqrt(string name, ICalculationNode baseCalculation = null) : this(null, name, baseCalculation) { }
		public Sqrt(ICalculationNode baseCalculation = null) : this(null, null, baseCalculation) { }
		
		public override float GetValue(Dictionary<string, object> context) {
			return (float)Math.Sqrt(BaseCalculation.GetValue(context));
		}
	}
}
