/*
 * Raises the base child to the power of the exponent child, computing through Math.Pow in double
 * and narrowing to float. The float overloads wrap the exponent in a ConstantValue.
 */
using System;
using System.Collections.Generic;

namespace Telmetra.StarDynasties.Engine.AI.CalculationTree {
	class Power : CalculationNode {
		readonly ICalculationNode BaseNode;
		readonly ICalculationNode PowerNode;

		/// <summary>
		/// ChildList holds the base first, then the exponent.
		/// </summary>
		public Power(string name, ICalculationNode baseNode, ICalculationNode powerNode) : base(name, new ICalculationNode[] { baseNode, powerNode }) {
			BaseNode = baseNode;
			PowerNode = powerNode;
		}

		public Power(ICalculationNode baseNode, ICalculationNode powerNode) : this(null, baseNode, powerNode) { }

		/// <summary>
		/// The float overloads take the exponent first.
		/// </summary>
		public Power(string name, float exponent, ICalculationNode baseNode) : this(name, baseNode, new ConstantValue(exponent)) { }

		public Power(float exponent, ICalculationNode baseNode) : this(null, exponent, baseNode) { }

		public override float GetValue(Dictionary<string, object> context) {
			// Both operands are read through the fields. Example: base 9 and exponent 0.5 give 3,
			// while a negative base with a fractional exponent gives NaN.
			return (float)Math.Pow(BaseNode.GetValue(context), PowerNode.GetValue(context));
		}
	}
}
