/*
 * Selects one of several child nodes by testing context predicates in order. The private
 * constructor appends the else node after the value nodes, so ChildList index i pairs with
 * ConditionList index i. The public overloads take two, four or five condition and value pairs and
 * forward them in order. Evaluation stops at the first true condition, so later conditions are not
 * run.
 */
using System.Collections.Generic;
using System.Linq;

namespace Telmetra.StarDynasties.Engine.AI.CalculationTree {
	/// <summary>
	/// Chain of conditions, each paired with a child: returns the value of the child paired with
	/// the first condition that holds, or of the last child when none does.
	/// </summary>
	class IfElseList : CalculationNode {
		public delegate bool ConditionalDelegateDef(Dictionary<string, object> context);

		readonly ConditionalDelegateDef[] ConditionList;

		/// <summary>
		/// Concat puts the else node last, so with n conditions ChildList holds n + 1 nodes and the
		/// else node sits at index n.
		/// </summary>
		IfElseList(ConditionalDelegateDef[] conditionList, ICalculationNode[] valueList, ICalculationNode elseNode) : base(valueList.Concat(new[] { elseNode }).ToArray()) {
			ConditionList = conditionList;
		}

		public IfElseList(ConditionalDelegateDef condition1, ICalculationNode value1, ConditionalDelegateDef condition2, ICalculationNode value2, ICalculationNode elseNode)
			: this(new[] { condition1, condition2 }, new[] { value1, value2 }, elseNode) { }

		public IfElseList(ConditionalDelegateDef condition1, ICalculationNode value1, ConditionalDelegateDef condition2, ICalculationNode value2, ConditionalDelegateDef condition3, ICalculationNode value3, ConditionalDelegateDef condition4, ICalculationNode value4, ICalculationNode elseNode)
			: this(new[] { condition1, condition2, condition3, condition4 }, new[] { value1, value2, value3, value4 }, elseNode) { }

		public IfElseList(ConditionalDelegateDef condition1, ICalculationNode value1, ConditionalDelegateDef condition2, ICalculationNode value2, ConditionalDelegateDef condition3, ICalculationNode value3, ConditionalDelegateDef condition4, ICalculationNode value4, ConditionalDelegateDef condition5, ICalculationNode value5, ICalculationNode elseNode)
			: this(new[] { condition1, condition2, condition3, condition4, condition5 }, new[] { value1, value2, value3, value4, value5 }, elseNode) { }

		public override float GetValue(Dictionary<string, object> context) {
			for(int i = 0; i < ConditionList.Length; i++) {
				if(ConditionList[i](context)) {
					return ChildList[i].GetValue(context);
				}
			}
			// Example with two conditions that both fail: ChildList holds value1, value2 and else,
			// and index 2 is the else node.
			return ChildList[ConditionList.Length].GetValue(context);
		}
	}
}
