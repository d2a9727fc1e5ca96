/*
 * Abstract base for filters that are parent nodes, so a subclass can attach fixed child nodes,
 * such as links or ranges, beneath the filter.
 */
using Telmetra.StarDynasties.Engine.Simulation;
using Telmetra.StarDynasties.Engine.Data.Entities;

namespace Telmetra.StarDynasties.Engine.Creator.Story.Filter
{
    internal abstract class ComplexFilter<T> : StoryParentNode, IFilter<T>
    {
        public ComplexFilter(string name = null, string helpInfo = null) : base(name, helpInfo)
        {
            // With no name given, the display name comes from the concrete runtime type, so each
            // subclass gets its own label.
            if (name == null) { this.Name = CreatorHelper.GetReadableName(this.GetType(), "Filter"); }
        }

        public abstract bool PassesFilter(T obj);

        public abstract string GetDescriptionScript();
    }
}
