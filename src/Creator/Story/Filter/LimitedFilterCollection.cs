using Telmetra.StarDynasties.Engine.Component;
using Telmetra.StarDynasties.Engine.Creator.Story.Ordering;
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.Creator.Story.Action;
using Telmetra.StarDynasties.Engine.Creator.Ui;
using Telmetra.StarDynasties.Engine.Creator.Editor;
using Telmetra.StarDynasties.Engine.Creator.Generator.Blueprint.Ui;

namespace Telmetra.StarDynasties.Engine.Creator.Story.Filter
{
    /// <summary>
    /// A filter collection with a cap on the number of children enforced by the editor. When the
    /// cap is one, it is shown as a single "Filter".
    /// </summary>
    internal class LimitedFilterCollection<T> : FilterCollection<T>, IEditorLimitedCollectionNode
    {
        public int MaxChildren { get; protected set; }

        public LimitedFilterCollection(int maxChildren) 
        {
            this.MaxChildren = maxChildren;
            if (this.MaxChildren == 1) { this.Name = "Filter"; }
        }
    }
}
