/*
 * Abstract base for leaf orderings: story nodes that compare two objects of type T. Subclasses
 * give the comparison.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Simulation;
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Creator.Story.Ordering
{
    [FilterSuffixInReadableNames("Comparer;Ordering")]
    internal abstract class Ordering<T> : StoryNode, IOrdering<T>
    {
        protected Ordering() : base() { }

        public abstract int Compare(T x, T y);
    }
}
