/*
 * Leaf node that tests a boolean function of the context and never chooses an action. Both Select
 * and Analyze turn the test into Success or Failure, and GetName adds the current TRUE or FALSE to
 * the label. A subclass can override IsTrue in place of supplying a delegate.
 */
using System;
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.AI.ActionTree
{
    /// <summary>
    /// Executes no actions and always returns either Success or Failure.
    /// </summary>
    class CheckNode : ActionTreeNode
    {
        System.Func<System.Collections.Generic.Dictionary<string, object>, bool> CheckDelegate;

        public CheckNode(Game game, LazyText name, ICalculationNode utility, System.Func<System.Collections.Generic.Dictionary<string, object>, bool> checkDelegate)
            : base(game, name, utility)
        {
            CheckDelegate = checkDelegate;
        }

        /// <summary>
        /// The delegate defaults to null. Such a node depends on a subclass overriding IsTrue,
        /// because the base IsTrue calls the delegate directly.
        /// </summary>
        public CheckNode(Game game, string name, System.Func<System.Collections.Generic.Dictionary<string, object>, bool> checkDelegate = null)
            : this(game, LazyText.Get(name), (ICalculationNode)null, checkDelegate) { }

        public CheckNode(Game game, System.Func<System.Collections.Generic.Dictionary<string, object>, bool> checkDelegate = null)
            : this(game, (LazyText)null, (ICalculationNode)null, checkDelegate) { }

        public override LazyText GetName(System.Collections.Generic.Dictionary<string, object> context)
        {
            LazyText name = LazyText.Get(base.GetName(context));
            // The check runs every time the name is requested, so the label shows the result for
            // the context passed in.
            name.Append(IsTrue(context) ? " (<pv>TRUE</pv>)" : " (<nv>FALSE</nv>)");
            return name;
        }

        protected override ExecutionState SelectSpecific(System.Collections.Generic.Dictionary<string, object> context, out ICharacterAction chosenAction)
        {
            chosenAction = null;
            return IsTrue(context) ? ExecutionState.Success : ExecutionState.Failure;
        }

        protected override ExpectedState AnalyzeSpecific(System.Collections.Generic.Dictionary<string, object> context, float branchProb, IList<ICharacterAction> actionList, IList<float> actionProbList)
        {
            return IsTrue(context) ? ExpectedState.Success : ExpectedState.Failure;
        }

        protected virtual bool IsTrue(System.Collections.Generic.Dictionary<string, object> context)
        {
            return CheckDelegate(context);
        }
    }
}
