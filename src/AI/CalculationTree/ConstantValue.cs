using System.Collections.Generic;

namespace Telmetra.StarDynasties.Engine.AI.CalculationTree {
	/// <summary>
	/// Leaf returning a fixed value, kept as a tunable parameter. The name labels it in the AI log;
	/// without one the log shows the type's name.
	/// </summary>
	class ConstantValue : CalculationNode {
		readonly CalcParam Value = new CalcParam("Value");

		public ConstantValue(string name, float value) : base(name) {
			Value.Value = value;
			AddParams(Value);
		}

		public ConstantValue(float value) : this(null, value) { }

		public override float GetValue(Dictionary<string, object> context) {
			return Value.Value;
		}
	}
}
