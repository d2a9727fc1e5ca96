/*
 * Abstract base for filters that judge an object of type T against a second object of type U. The
 * second object is chosen through a Link child node, added once in the constructor, that
 * subclasses read as OtherLink.
 */
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.Creator.Story.Context;

namespace Telmetra.StarDynasties.Engine.Creator.Story.Filter
{
    internal abstract class FilterOnRelationship<T, U> : StoryParentNode, IFilter<T>
        where U : class
    {
        protected Link<U> OtherLink { get; private set; }

        public FilterOnRelationship(string name, string helpInfo, string otherLinkName, bool otherCanBeEmpty = false)
            : base(name, helpInfo)
        {
            if (name == null) { this.Name = CreatorHelper.GetReadableName(this.GetType(), "Filter"); }
            // With no link name given, it becomes "Other " plus U's type name, for example "Other
            // Faction" when U is Faction.
            this.AddFixedChild(this.OtherLink = new Link<U>(otherLinkName == null ? "Other " + typeof(U).Name : otherLinkName, otherCanBeEmpty));
        }

        public FilterOnRelationship(string otherLinkName = null) : this(null, null, otherLinkName) { }

        public abstract bool PassesFilter(T obj);

        public abstract string GetDescriptionScript();
    }
}
