/*
 * Effect that exposes the list of storylets it contains.
 */
using System.Collections.Generic;

namespace Telmetra.StarDynasties.Engine.Creator.Story.Effects
{
    interface IStoryContainingEffect
    {
        IList<Storylet> StoryletList { get; }
    }
}
