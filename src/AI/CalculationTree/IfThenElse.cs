using System.Collections.Generic;

namespace Telmetra.StarDynasties.Engine.AI.CalculationTree {
	/// <summary>
	/// Returns the then child's value when the condition holds, else the else child's value. A
	/// missing else child gives 0.
	/// </summary>
	class IfThenElse : CalculationNode {
		public delegate bool GetBooleanDelegateDef(Dictionary<string, object> context);

		readonly GetBooleanDelegateDef Condition;

		public IfThenElse(string name, GetBooleanDelegateDef condition, ICalculationNode thenNode, ICalculationNode elseNode = null) : base(name, thenNode, elseNode ?? new ConstantValue(0)) {
			Condition = condition;
		}

		public IfThenElse(GetBooleanDelegateDef condition, ICalculationNode thenNode, ICalculationNode elseNode = null) : this(null, condition, thenNode, elseNode) { }

		public override float GetValue(Dictionary<string, object> context) {
			return GetChosenChild(context).GetValue(context);
		}

		/// <summary>
		/// The child whose value is returned in this context.
		/// </summary>
		internal ICalculationNode GetChosenChild(Dictionary<string, object> context) {
			return Condition(context) ? ChildList[0] : ChildList[1];
		}
	}
}
