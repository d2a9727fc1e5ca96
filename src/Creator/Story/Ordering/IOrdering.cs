using System.Collections.Generic;

namespace Telmetra.StarDynasties.Engine.Creator.Story.Ordering
{
    /// <summary>
    /// Story node that orders items of type T.
    /// </summary>
    interface IOrdering<T> : IStoryNode, IComparer<T>
    {
    }
}
