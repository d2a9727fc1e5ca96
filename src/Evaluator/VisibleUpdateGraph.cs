/*
 * Builds and owns a forest of visible-update nodes mirrored from event updates. AddRoot turns an
 * event update into a root; when the update is invisible and invisibles are discarded, its visible
 * descendants become roots instead. AddChildren mirrors the event tree under each node, dropping
 * invisible and Replace updates but keeping their descendants. Lookups search the forest
 * depth-first, and releasing the graph disposes every root along with its subtree.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Evaluator
{
    public class VisibleUpdateGraph : DisposablePooledObject
    {
        private Game Game;
        private readonly XList<VisibleUpdate> _UpdateTreeList = new XList<VisibleUpdate>();

        internal static VisibleUpdateGraph Get(Game game, int id, UpdateChain chain = null)
        {
            // Reuses a pooled graph or builds one. Optional chain updates are added as roots with
            // discardInvisible false, so each becomes a root whatever its visibility.
            var result = Get<VisibleUpdateGraph>(() => new VisibleUpdateGraph());
            result.Game = game;
            result.ID = id;
            if (chain != null)
            {
                // If all updates are visible, this will make this dumb few-updates-stacked-on-top-of-each-other graph. 
                for (int i = 0; i < chain.UpdateList.Count; i++)
                {
                    result.AddRoot(chain.UpdateList[i], false, null);
                }
            }
            return result;
        }

        public int ID { get; private set; }
        
        // The list of top level updates, and any significant updates that may subsequently follow
        public IList<VisibleUpdate> UpdateTreeList
        {
            get
            {
                return _UpdateTreeList.AsReadOnlyReuse();
            }
        }

        protected VisibleUpdateGraph()
        {
        }

        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append("Visualizing update graph ");
            sb.Append(ID);
            sb.AppendLine();
            for (int i = 0; i < UpdateTreeList.Count; i++)
            {
                Visualize(sb, UpdateTreeList[i], 0);
            }

            return sb.ToString();
        }

        protected override void OnRelease()
        {
            Game = null;
            // Disposing the roots cascades through VisibleUpdate.OnRelease to every descendant
            // node.
            _UpdateTreeList.DisposeContentsAndClear();
        }

        /// <summary>
        /// Returns the created node. It returns null when update is exceptUpdate, or when update is
        /// invisible and discardInvisible is true; in that case its children are tried as roots
        /// recursively, so roots may still be added. forceVisibleUpdate counts as visible.
        /// </summary>
        internal VisibleUpdate AddRoot(EventUpdate update, bool discardInvisible, EventUpdate exceptUpdate = null, EventUpdate forceVisibleUpdate = null)
        {
            if (update != exceptUpdate)
            {
                if (!discardInvisible || update == forceVisibleUpdate || update.IsVisible())
                {
                    VisibleUpdate visUp = VisibleUpdate.Get(Game, this, update, exceptUpdate);
                    AddChildren(update, visUp, exceptUpdate, forceVisibleUpdate);
                    _UpdateTreeList.Add(visUp);
                    return visUp;
                }

                if (update.ChildList != null)
                {
                    for (int i = 0; i < update.ChildList.Count; i++)
                    {
                        AddRoot(update.ChildList[i], true, exceptUpdate, forceVisibleUpdate);
                    }
                }
                return null;
            }

            return null;
        }

        internal void RemoveRoot(VisibleUpdate visibleUpdate)
        {
            // Only top-level nodes are found; a node deeper in a tree is left untouched. A match
            // is disposed before removal, so the caller's reference must not be used afterwards.
            int indexOf = _UpdateTreeList.IndexOf(visibleUpdate);
            if (indexOf > -1)
            {
                _UpdateTreeList[indexOf].Dispose();
                _UpdateTreeList.RemoveAt(indexOf);
            }
        }

        internal VisibleUpdate GetVisibleUpdate(EventUpdate update)
        {
            // Returns the first match in depth-first order, taking roots in insertion order, or
            // null when no node wraps the update.
            for (int i = 0; i < _UpdateTreeList.Count; i++)
            {
                VisibleUpdate result = GetVisibleUpdate(_UpdateTreeList[i], update);
                if (result != null)
                {
                    return result;
                }
            }

            return null;
        }

        internal VisibleUpdate GetVisibleUpdate(VisibleUpdate rootUpdate, EventUpdate update)
        {
            // Matches by event-update reference, checking the node itself before any of its
            // children.
            if (rootUpdate.Update == update)
            {
                return rootUpdate;
            }

            for (int i = 0; i < rootUpdate.ChildList.Count; i++)
            {
                VisibleUpdate result = GetVisibleUpdate(rootUpdate.ChildList[i], update);
                if (result != null)
                {
                    return result;
                }
            }

            return null;
        }

        /// <summary>
        /// Visible children without a Replace edge become nodes. Replace-edge or invisible children are
        /// skipped, but their descendants are attached to the current node, which flattens the
        /// tree. Subtrees under exceptUpdate are left out entirely.
        /// </summary>
        private void AddChildren(EventUpdate update, VisibleUpdate visibleUpdate, EventUpdate exceptUpdate, EventUpdate forceVisibleUpdate)
        {
            if (update.ChildList != null)
            {
                for (int i = 0; i < update.ChildList.Count; i++)
                {
                    // Skipping exceptUpdate here drops its entire subtree, including any visible
                    // descendants.
                    if (update.ChildList[i] != exceptUpdate)
                    {
                        // forceVisibleUpdate is treated as visible, but the Replace check below
                        // still applies to it.
                        if (update.ChildList[i].IsVisible() || update.ChildList[i] == forceVisibleUpdate)
                        {
                            if (update.ChildList[i].Abstraction != StoryAbstraction.Replace)
                            {
                                var visUp = VisibleUpdate.Get(Game, this, update.ChildList[i], exceptUpdate);
                                visibleUpdate.AddChild(visUp);
                                // Recursion continues under the new node, so the child's visible
                                // descendants become its children.
                                AddChildren(update.ChildList[i], visUp, exceptUpdate, forceVisibleUpdate);
                            }
                            else
                            {
                                AddChildren(update.ChildList[i], visibleUpdate, exceptUpdate, forceVisibleUpdate);
                            }
                        }
                        else
                        {
                            // If the child update is not visible, pass through its grandchildren so visible ones can be added
                            AddChildren(update.ChildList[i], visibleUpdate, exceptUpdate, forceVisibleUpdate);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes one tab per depth level, then the node's summary, then its children one level
        /// deeper. In debug mode each summary includes its importance suffix.
        /// </summary>
        private void Visualize(StringBuilder str, VisibleUpdate update, int indent)
        {
            for (var i = 0; i < indent; i++)
            {
                str.Append("\t");
            }
            str.Append("- ");
            str.AppendLine(update.Summary.ToString());
            for (int i = 0; i < update.ChildList.Count; i++)
            {
                Visualize(str, update.ChildList[i], indent + 1);
            }
        }
        
        private static log4net.ILog Log = log4net.LogManager.GetLogger(typeof(VisibleUpdateGraph));
    }
}
