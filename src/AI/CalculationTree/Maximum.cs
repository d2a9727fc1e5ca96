/*
 * Returns the largest value among the child nodes. The minValue overloads append a constant child,
 * so the result never falls below that floor.
 */
using System.Collections.Generic;
using System.Linq;

namespace Telmetra.StarDynasties.Engine.AI.CalculationTree {
	class Maximum : CalculationNode {
		public Maximum(Game game, string name, params ICalculationNode[] childList) : base(game, name, childList) { }
		public Maximum(Game game, params ICalculationNode[] childList) : this(game, null, childList) { }
		public Maximum(string name, params ICalculationNode[] childList) : this(null, name, childList) { }
		/// <summary>
		/// The floor becomes an extra ConstantValue named Minimum at the end of the child list. For
		/// example, floor 0 with children giving -2 and -5 returns 0.
		/// </summary>
		public Maximum(string name, float minValue, params ICalculationNode[] childList) : this(name, childList.Concat(new List<ICalculationNode> { new ConstantValue("Minimum", minValue) }).ToArray()) { }
		public Maximum(params ICalculationNode[] childList) : this(null, null, childList) { }
		public Maximum(float minValue, params ICalculationNode[] childList) : this(null, minValue, childList) { }

		public override float GetValue(Dictionary<string, object> context) {
			// Max over an empty child list throws, so at least one child or a floor is needed.
			return ChildList.Max(n => n.GetValue(context));
		}
	}
}
