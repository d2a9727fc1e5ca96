using System;
using System.Collections.Generic;

namespace Telmetra.StarDynasties.Engine.AI.CalculationTree {
	/// <summary>
	/// Leaf whose value comes from a function of the context, or from a number stored in the
	/// context under a key. The name labels it in the AI log.
	/// </summary>
	class GetValueCalc : CalculationNode {
		readonly Func<Dictionary<string, object>, float> Getter;

		public GetValueCalc(string name, Func<Dictionary<string, object>, float> getter) : base(name) {
			Getter = getter;
		}

		public GetValueCalc(string name, string contextKey) : this(name, c => Convert.ToSingle(c[contextKey])) { }

		public override float GetValue(Dictionary<string, object> context) {
			return Getter(context);
		}
	}
}
