/*
 * Lets an action be skipped without failing the tree. Selection turns a Failure from ActionNode
 * into Success and passes Executing through unchanged. Analysis still records the action and its
 * branch probability when ActionNode finds it possible, but always reports Success.
 */
using System;
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Actions;

namespace Telmetra.StarDynasties.Engine.AI.ActionTree {
	class ActionIfPossibleNode : ActionNode {
		public ActionIfPossibleNode(Game game, CalculationTree.ICalculationNode utility, Func<Dictionary<string, object>, ICharacterAction> actionMap) : base(game, utility, actionMap) { }
		public ActionIfPossibleNode(Game game, Func<Dictionary<string, object>, ICharacterAction> actionMap) : this(game, null, actionMap) { }
		public ActionIfPossibleNode(Game game, CalculationTree.ICalculationNode utility = null) : this(game, utility, null) { }

		protected override ExecutionState SelectSpecific(Dictionary<string, object> context, out ICharacterAction chosenAction) {
			var result = base.SelectSpecific(context, out chosenAction);
			// Only Failure is rewritten. On Failure the base call has already set chosenAction to
			// null, so the caller gets Success with no action to run.
			if(result == ExecutionState.Failure) {
				result = ExecutionState.Success;
			}
			return result;
		}

		protected override ExpectedState AnalyzeSpecific(Dictionary<string, object> context, float branchProb, IList<ICharacterAction> actionList, IList<float> actionProbList) {
			base.AnalyzeSpecific(context, branchProb, actionList, actionProbList);
			return ExpectedState.Success;
		}
	}
}
