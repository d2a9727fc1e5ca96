using System;
using System.Collections.Generic;

namespace Telmetra.StarDynasties.Engine.AI.CalculationTree {
	/// <summary>
	/// Raises the base child to the power of the exponent child.
	/// </summary>
	class Power : CalculationNode {
		readonly ICalculationNode BaseNode;
		readonly ICalculationNode PowerNode;

		/// <summary>
		/// The constructor takes the exponent first, but ChildList holds the base first, then the
		/// exponent.
		/// </summary>
		public Power(string name, ICalculationNode powerNode, ICalculationNode baseNode) : base(name, new ICalculationNode[] { baseNode, powerNode }) {
			BaseNode = baseNode;
			PowerNode = powerNode;
		}

		public Power(ICalculationNode powerNode, ICalculationNode baseNode) : this(null, powerNode, baseNode) { }

		public Power(string name, float exponent, ICalculationNode baseNode) : this(name, new ConstantValue(exponent), baseNode) { }

		public Power(float exponent, ICalculationNode baseNode) : this(null, exponent, baseNode) { }

		public override float GetValue(Dictionary<string, object> context) {
			// Math.Pow returns NaN for a negative base with a non-integer exponent.
			return (float)Math.Pow(BaseNode.GetValue(context), PowerNode.GetValue(context));
		}
	}
}
