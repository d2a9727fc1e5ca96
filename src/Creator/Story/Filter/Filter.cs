/*
 * Abstract base for leaf filters: a plain StoryNode with no child nodes, unlike ComplexFilter,
 * that subclasses give a pass test and a description.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Ordering;
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Creator.Story.Filter
{
    internal abstract class Filter<T> : StoryNode, IFilter<T>
    {
        public Filter(string name = null, string helpInfo = null) : base(name, helpInfo)
        {
            // With no name given, the name is derived from the concrete runtime type through
            // CreatorHelper.GetReadableName.
            if (name == null) { this.Name = CreatorHelper.GetReadableName(this.GetType(), "Filter"); }
        }

        public abstract bool PassesFilter(T obj);

        public abstract string GetDescriptionScript();
    }
}
