/*
 * A weighted character story event that picks which internal character event it replaces;
 * ReplacementInternalEvents reads InternalEvent to file it under that event's list.
 */
using Telmetra.StarDynasties.Engine.Creator;
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Creator.Story.Events;

namespace Telmetra.StarDynasties.Engine.Simulation.StoryEvents.Creator.CustomEvents
{
    [HideFromEditor]
    internal class StoryEventReplacingInternalCharacterEvent : WeightedStoryEventRelatedToCharacterBase
    {
        private readonly StoryEnumSelectionNode<ReplacedInternalCharacterEvent> InternalEventNode;

        public ReplacedInternalCharacterEvent InternalEvent
        {
            get { return InternalEventNode.GetSelectedItem(); }
        }

        public StoryEventReplacingInternalCharacterEvent()
        {
            // The selector goes in at index 0, before any fixed children already added by the base
            // constructor.
            InsertFixedChild(0, InternalEventNode = new StoryEnumSelectionNode<ReplacedInternalCharacterEvent>());
        }
    }
}
