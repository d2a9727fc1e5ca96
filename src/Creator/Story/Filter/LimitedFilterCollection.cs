/*
 * A filter collection with a child limit read by the editor through MaxChildren. A collection
 * limited to one child is named "Filter".
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Ordering;
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.Creator.Editor;

namespace Telmetra.StarDynasties.Engine.Creator.Story.Filter
{
    internal class LimitedFilterCollection<T> : FilterCollection<T>, IEditorLimitedCollectionNode
    {
        public int MaxChildren { get; protected set; }

        public LimitedFilterCollection(int maxChildren) 
        {
            this.MaxChildren = maxChildren;
            // A single-child collection takes the name "Filter" instead of the base name
            // "Filters".
            if (this.MaxChildren == 1) { this.Name = "Filter"; }
        }
    }
}
