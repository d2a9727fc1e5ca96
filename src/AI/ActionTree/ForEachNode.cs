/*
 * Shared base for nodes that run their first child once for each element returned by GetElements.
 * It holds the per-run state that subclasses use to resume: LastSelectedElement and
 * ConsideredElements, which ResetSpecific clears. Because it implements IContextModifier,
 * ActionTreeNode hands every Specific method a copy of the context. The per-element writes below
 * therefore go into that copy and never into the caller's dictionary.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.AI.ActionTree
{
    /// <summary>
    /// A node class that loops over a set of elements
    /// </summary>
    abstract class ForEachNode<T> : ActionTreeNode, IContextModifier
    {
        /// <summary>
        /// The context key that receives the current element. When it is null or empty, no key is
        /// written and only the ModifyContext(context, element) hook runs.
        /// </summary>
        readonly string ElementToScopeName;

        protected abstract IEnumerable<T> GetElements(System.Collections.Generic.Dictionary<string, object> context);

        protected T LastSelectedElement;

        protected HashSet<T> ConsideredElements;

        protected float SelectionProbMultiplier;

        public ForEachNode(Game game, LazyText name, ICalculationNode utility, string elementToScopeName, IActionTreeNode childNode)
            : base(game, name, utility)
        {
            ElementToScopeName = elementToScopeName;

            // A null child is allowed here, but subclasses read ChildList[0], so a child must be
            // added before the node is used.
            if (childNode != null)
                AddChildNode(childNode);
        }

        protected override void ResetSpecific()
        {
            LastSelectedElement = default(T);
            ConsideredElements = null;
        }

        /// <summary>
        /// The element overwrites the same key on each call, so one dictionary can be reused while
        /// iterating over elements.
        /// </summary>
        protected void ModifyContextForSpecificElement(System.Collections.Generic.Dictionary<string, object> context, T element)
        {
            if (!string.IsNullOrEmpty(ElementToScopeName))
                context[ElementToScopeName] = element;
            ModifyContext(context, element);
        }

        protected virtual void ModifyContext(System.Collections.Generic.Dictionary<string, object> context, T element)
        {
        }

        /// <summary>
        /// GetModifiedContext calls this once per entry point, on the fresh copy, before any
        /// per-element changes are made.
        /// </summary>
        public virtual void ModifyContext(System.Collections.Generic.Dictionary<string, object> context)
        {
        }
    }
}
