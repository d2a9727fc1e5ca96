/*
 * Story node that can fire its story event across a list when asked.
 */
using Telmetra.StarDynasties.Engine.Creator.Editor;

namespace Telmetra.StarDynasties.Engine.Creator.Story.Effects
{
    internal interface ITriggerStoryEventOnListNode : IStoryNode
    {
        void DoStoryEventOnList();
    }
}
