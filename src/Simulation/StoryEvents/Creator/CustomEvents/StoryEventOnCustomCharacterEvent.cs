using Telmetra.StarDynasties.Engine.Creator.Editor;
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Creator.Story.Events;
using Telmetra.StarDynasties.Engine.Simulation.StoryEvents.Creator.CustomEvents;

namespace Telmetra.StarDynasties.Engine.Simulation.StoryEvents.Creator.CustomEvents
{
    /// <summary>
    /// Story events of this kind are grouped into weighted lists by their custom event identifier
    /// When a custom character event is triggered with a matching identifier, one of them is chosen by weight and occurs
    /// 
    /// For example, you can use this to trigger a unique story on each occurence of an tournament. Or an after battle, 
    /// or after a trade is negotiated, etc. The possibilities are limited only by custom event triggers
    /// </summary>
    internal class StoryEventOnCustomCharacterEvent : WeightedStoryEventRelatedToCharacterBase
    {
        private readonly StoryStringNode CustomEventIdentifierNode;
        public string CustomEventIdentifier => CustomEventIdentifierNode.GetValue();

        public StoryEventOnCustomCharacterEvent() : base()
        {
            // Inserted at index 0 so the identifier comes before the fields the base class adds.
            InsertFixedChild(0, CustomEventIdentifierNode = new StoryStringNode(StringPropertySize.Small, canBeEmpty: false, "Custom Event Identifier"));
        }
    }
}
