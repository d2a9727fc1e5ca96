/*
 * A star system story event that adds a selector for which internal star system event it follows,
 * exposed as InternalEvent.
 */
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Creator.Story.Events;

namespace Telmetra.StarDynasties.Engine.Simulation.StoryEvents.Creator.CustomEvents
{
    internal class StoryEventAfterInternalStarSystemEvent : StoryEventRelatedToStarSystemBase
    {
        private readonly StoryEnumSelectionNode<AfterInternalStarSystemEvent> InternalEventNode;

        public AfterInternalStarSystemEvent InternalEvent
        {
            get { return InternalEventNode.GetSelectedItem(); }
        }

        public StoryEventAfterInternalStarSystemEvent()
        {
            // Inserting at index 0 puts the selector ahead of any fixed children added by the base
            // constructor, which runs before this one.
            InsertFixedChild(0, InternalEventNode = new StoryEnumSelectionNode<AfterInternalStarSystemEvent>());
        }
    }
}
