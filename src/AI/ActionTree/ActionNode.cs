/*
 * Leaf of the action tree that builds one character action from the shared context dictionary
 * through a supplied delegate. It offers that action only when it is valid and its actor can pay
 * its cost. Naming, selection, analysis and listing all start from GetAction, so they see whatever
 * the delegate returns for the same context. With no delegate, every path behaves as if no action
 * exists.
 */
using System;
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.AI.ActionTree {
	class ActionNode : ActionTreeNode {
		/// <summary>
		/// May be null, in which case GetAction returns null and the node fails selection and
		/// analysis and lists nothing.
		/// </summary>
		Func<Dictionary<string, object>, ICharacterAction> ActionMap;

		public ActionNode(Game game, CalculationTree.ICalculationNode utility, Func<Dictionary<string, object>, ICharacterAction> actionMap) : base(game, null, utility) {
			ActionMap = actionMap;
		}
		public ActionNode(Game game, Func<Dictionary<string, object>, ICharacterAction> actionMap) : this(game, null, actionMap) { }
		public ActionNode(Game game, CalculationTree.ICalculationNode utility = null) : this(game, utility, null) { }
		/// <summary>
		/// A missing delegate or a null action gives the fixed text rather than a title.
		/// </summary>
		public override LazyText GetName(Dictionary<string, object> context) {
			var action = GetAction(context);
			if(action == null) {
				return LazyText.Get("No action");
			}
			return action.GetTitle(null, false);
		}

		public ICharacterAction GetActionIfValid(Dictionary<string, object> context) {
			var action = GetAction(context);
			if(action != null && action.IsValid()) {
				return action;
			}
			return null;
		}

		protected override ExecutionState SelectSpecific(Dictionary<string, object> context, out ICharacterAction chosenAction) {
			// If already executing, we echo the last message
			if(LastExecutionState == ExecutionState.Executing) {
				chosenAction = null;
				return ExecutionState.Success;
			}

			var action = GetAction(context);
			// Selection also checks that the cost can be paid. GetActionIfValid, used by
			// AppendAllPossibleSpecific, checks validity only, so a valid action the actor cannot
			// afford is still listed as possible.
			if(action != null && action.IsValid() && action.Cost.CanPay(action.Actor)) {
				chosenAction = action;
				return ExecutionState.Executing;
			}
			else {
				chosenAction = null;
				return ExecutionState.Failure;
			}
		}

		protected override ExpectedState AnalyzeSpecific(Dictionary<string, object> context, float branchProb, IList<ICharacterAction> actionList, IList<float> actionProbList) {
			var action = GetAction(context);
			if(action != null && action.IsValid() && action.Cost.CanPay(action.Actor)) {
				// The action and the probability of reaching this branch are added together,
				// keeping the two lists index-aligned.
				actionList.Add(action);
				actionProbList.Add(branchProb);
				return ExpectedState.Success;
			}
			else {
				return ExpectedState.Failure;
			}
		}

		protected override void AppendAllPossibleSpecific(Dictionary<string, object> context, IList<ICharacterAction> actionList) {
			var action = GetActionIfValid(context);
			if(action != null) {
				actionList.Add(action);
			}
		}

		public virtual ICharacterAction GetAction(Dictionary<string, object> context) {
			if(ActionMap != null) {
				return ActionMap(context);
			}
			return null;
		}
	}
}
