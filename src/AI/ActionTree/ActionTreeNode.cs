/*
 * Base class for action-tree nodes: each node holds a list of child nodes, an optional utility
 * calculation and a display name. The public entry points Select, Analyze, AppendAll and
 * GetNextNodes first pass the context through GetModifiedContext and then call the matching
 * Specific override in the subclass. Select stores its result in LastExecutionState, which
 * subclasses read on their next call to resume a child that reported Executing. Reset puts that
 * state back to Success, resets every child and then calls ResetSpecific. ActionTreeNodeView wraps
 * a NextActionTreeNode for the UI and builds child views only when they are asked for.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.AI.ActionTree
{
    abstract class ActionTreeNode : IActionTreeNode, IActionTreeNodeContainer
    {
        /// <summary>
        /// The logger is keyed to ActionTreeNode rather than GetType(), so every subclass logs
        /// under the same name.
        /// </summary>
        protected log4net.ILog Log = log4net.LogManager.GetLogger(typeof(ActionTreeNode));

        // === CONSTRUCTOR ===

        public readonly Game Game;

        /// <summary>
        /// Built once in the constructor and returned as is by the base GetName.
        /// </summary>
        readonly LazyText Name;

        public ActionTreeNode(Game game, LazyText name, ICalculationNode utility)
        {
            Game = game;
            Utility = utility;
            ChildList = new List<IActionTreeNode>();

            // The default name is the concrete type name followed by each base type name, stopping
            // before ActionTreeNode or before any ForEachNode<>. For example, class X :
            // ForEachSelectorNode<int> gives "X : ForEachSelectorNode`1".
            Type type = GetType();
            string defaultName = type.Name;

            type = type.BaseType;
            while (type != null && type != typeof(ActionTreeNode) && (!type.IsGenericType || type.GetGenericTypeDefinition() != typeof(ForEachNode<>)))
            {
                defaultName += " : " + type.Name;
                type = type.BaseType;
            }

            Name = LazyText.Get();
            // A supplied name is shown first, with the derived type chain after it in parentheses.
            if (name != null)
                Name.Append(name, " (" + defaultName + ")");
            else
                Name.Append(defaultName);
        }

        /// <summary>
        /// The setter is private, so subclasses can only change the children through AddChildNode
        /// and Remove.
        /// </summary>
        protected List<IActionTreeNode> ChildList{get;private set;}
        protected ExecutionState LastExecutionState { get; private set; }

        // === CHILDREN ===

        public IEnumerable<IActionTreeNode> Children { get { return ChildList; } }

        public void AddChildNode(IActionTreeNode childNode)
        {
            ChildList.Add(childNode);
        }

        /// <summary>
        /// Only children whose runtime type is exactly T are removed, not subclasses of T.
        /// Decrementing i after RemoveAt makes sure the element that shifted into slot i is checked
        /// too.
        /// </summary>
        public void Remove<T>() where T : class, IActionTreeNode
        {
            Type type = typeof(T);
            for (int i = 0; i < ChildList.Count; i++)
            {
                if (ChildList[i].GetType() == type)
                {
                    ChildList.RemoveAt(i);
                    i--;
                }
            }
        }

        /// <summary>
        /// Direct children are checked first, by exact type. Only then does the search recurse into
        /// each child that is itself a container, in list order. It returns null when nothing
        /// matches.
        /// </summary>
        public T Get<T>() where T : class, IActionTreeNode
        {
            Type type = typeof(T);
            foreach (IActionTreeNode n in ChildList)
            {
                if (n.GetType() == type)
                    return n as T;
            }

            foreach (IActionTreeNode child in ChildList)
            {
                IActionTreeNodeContainer n = child as IActionTreeNodeContainer;
                if (n == null)
                    continue;
                T t = n.Get<T>();
                if (t != null)
                    return t;
            }

            return default(T);
        }

        // === RESET ===

        public void Reset()
        {
            // The state is reset to Success and not to Executing, so the next Select on a resuming
            // subclass starts a fresh run.
            LastExecutionState = ExecutionState.Success;
            for (int i = 0; i < ChildList.Count; i++)
                ChildList[i].Reset();
            ResetSpecific();
        }

        /// <summary>
        /// Must reset all internal state back to the state the node had after construction.
        /// </summary>
        protected virtual void ResetSpecific()
        {
        }

        // === DATA ACCESS ===

        public virtual LazyText GetName(System.Collections.Generic.Dictionary<string, object> context)
        {
            return Name;
        }

        /// <summary>
        /// Can be null, because several subclass constructors pass null for the utility.
        /// </summary>
        public virtual ICalculationNode Utility { get; protected set; }

        // === LOGGING ==

        protected bool IsLogging{
            get {
                return Game.AI.ActionTreeLogger.IsLogging;
            }
        }

        /// <summary>
        /// Logs the choice before delegating to the child. The child's utility is passed to the
        /// logger only when trackutility is set. childIndex must be a valid index into ChildList.
        /// </summary>
        protected ExecutionState SelectChild(int childIndex, string analysis, System.Collections.Generic.Dictionary<string, object> context, bool trackutility, out Actions.ICharacterAction chosenAction)
        {
            if (IsLogging)
                Game.AI.ActionTreeLogger.SelectChild(this, ChildList[childIndex], context, analysis, trackutility ? ChildList[childIndex].Utility : null);

            return ChildList[childIndex].Select(context, out chosenAction);
        }

        public ExecutionState Select(System.Collections.Generic.Dictionary<string, object> context, out Actions.ICharacterAction chosenAction)
        {
            try
            {
                // For nodes that implement IContextModifier this is a private copy, so the
                // subclass can write into it without touching the caller's dictionary.
                LastExecutionState = SelectSpecific(GetModifiedContext(context), out chosenAction);
            }
            catch (Exception e)
            {
                // An exception counts as Failure with no action. Because the Failure is also
                // stored in LastExecutionState, the next call will not try to resume.
                Log.Error("Exception when executing SelectSpecific for {" + GetName(context).ToString() + "}", e);
                chosenAction = null;
                LastExecutionState = ExecutionState.Failure;
            }

            // The logger gets the caller's context, not the modified one.
            if (IsLogging)
                Game.AI.ActionTreeLogger.SelectionReturns(this, context, LastExecutionState);

            return LastExecutionState;
        }

        protected abstract ExecutionState SelectSpecific(System.Collections.Generic.Dictionary<string, object> context, out Actions.ICharacterAction chosenAction);

        public ExpectedState Analyze(System.Collections.Generic.Dictionary<string, object> context, float branchProb, IList<Actions.ICharacterAction> actionList, IList<float> actionProbList)
        {
            Log.Debug("Analyze node " + GetName(context).ToString() + " (branchProb = " + branchProb.ToString("n4") + ")");
            ExpectedState state = AnalyzeSpecific(GetModifiedContext(context), branchProb, actionList, actionProbList);
            // Unlike Select, Analyze does not catch exceptions, so they reach the caller.
            Log.Debug("Node " + GetName(context) + " returned " + state.ToString());
            return state;
        }

        protected abstract ExpectedState AnalyzeSpecific(System.Collections.Generic.Dictionary<string, object> context, float branchProb, IList<Actions.ICharacterAction> actionList, IList<float> actionProbList);

        public void AppendAll(System.Collections.Generic.Dictionary<string, object> context, IList<Actions.ICharacterAction> actionList)
        {
            AppendAllPossibleSpecific(GetModifiedContext(context), actionList);
        }

        protected virtual void AppendAllPossibleSpecific(System.Collections.Generic.Dictionary<string, object> context, IList<Actions.ICharacterAction> actionList)
        {
        }

        /// <summary>
        /// Only an IContextModifier gets a copy, which ModifyContext then changes. Any other node
        /// gets back the same dictionary instance as the caller.
        /// </summary>
        internal System.Collections.Generic.Dictionary<string, object> GetModifiedContext(System.Collections.Generic.Dictionary<string, object> context)
        {
            IContextModifier cm = this as IContextModifier;
            if (cm != null)
            {
                context = new System.Collections.Generic.Dictionary<string, object>(context);
                cm.ModifyContext(context);
            }
            return context;
        }

        public IEnumerable<NextActionTreeNode> GetNextNodes(System.Collections.Generic.Dictionary<string, object> context)
        {
            return GetNextNodesSpecific(GetModifiedContext(context));
        }

        /// <summary>
        /// With no override, a node shows no further nodes in the tree view.
        /// </summary>
        protected virtual IEnumerable<NextActionTreeNode> GetNextNodesSpecific(System.Collections.Generic.Dictionary<string, object> context)
        {
            return Enumerable.Empty<NextActionTreeNode>();
        }

        protected void LogMessage(System.Collections.Generic.Dictionary<string, object> context, string msg, ICalculationNode utility = null)
        {
            Game.AI.ActionTreeLogger.LogMessage(this, context, msg, utility);
        }
    }

    /// <summary>
    /// UI interface to be able to access the internals of an action tree.
    /// </summary>
    public class ActionTreeNodeView
    {
        internal readonly NextActionTreeNode NextNode;

        // === CONSTRUCTOR ===

        internal ActionTreeNodeView(NextActionTreeNode nextNode)
        {
            NextNode = nextNode;
        }

        // === MEMBERS ===

        public LazyText Name { get { return NextNode.Node.GetName(NextNode.ModifiedContext); } }

        /// <summary>
        /// Recomputed on every access, so each read builds new views from the current game state.
        /// </summary>
        public IEnumerable<ActionTreeNodeView> NextNodes
        {
            get
            {
                return NextNode.Node.GetNextNodes(NextNode.ModifiedContext)
                                        .Select(n => new ActionTreeNodeView(n));
            }
        }

        public string Analysis { get { return NextNode.Analysis; } }

        /// <summary>
        /// Null when the node has no utility.
        /// </summary>
        public CalculationNodeView Utility { get { return NextNode.Node.Utility == null ? null : new CalculationNodeView(NextNode.Node.Utility, NextNode.ModifiedContext); } }

        // === EQUALITY AND HASH CODE ===

        public override bool Equals(object obj)
        {
            ActionTreeNodeView ctnv = obj as ActionTreeNodeView;
            // Views are equal when they wrap the same node object, even if their contexts differ.
            // GetHashCode uses the same node, so the two stay consistent.
            return ctnv != null && NextNode.Node == ctnv.NextNode.Node;
        }

        public override int GetHashCode()
        {
            return NextNode.Node.GetHashCode();
        }
    }
}
