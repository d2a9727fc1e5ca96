/*
 * Story effect that fires a named custom character event. When it runs, it passes its identifier
 * and its linked character to StoryEventsDom's CustomEvents, which picks a weighted event from
 * that identifier's group.
 */
using Telmetra.StarDynasties.Engine.Creator.Editor;
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.Creator.Story.Effects;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Simulation.StoryEvents.Creator.CustomEvents;

namespace Telmetra.StarDynasties.Engine.Simulation.StoryEvents.Creator.CustomEvents
{
    internal class TriggerCustomCharacterEventEffect : StoryNodeEffect
    {
        private readonly StoryStringNode CustomEventIdentifier;
        private readonly Link<Character> CharacterLink;
        private StoryEventsDom StoryEventsDom;

        public TriggerCustomCharacterEventEffect() : base(null, null)
        {
            // The identifier may not be empty; the children are added in a fixed order, identifier
            // first and then the related character.
            AddFixedChild(CustomEventIdentifier = new StoryStringNode(StringPropertySize.Small, canBeEmpty: false, "Custom Event Identifier"));
            AddFixedChild(CharacterLink = new Link<Character>("Related Character"));
        }

        protected override void OnRefsUpdated()
        {
            base.OnRefsUpdated();
            // The domain is only looked up here; if Game is null the field stays null, so Do needs
            // this to have run with a game present.
            StoryEventsDom = Game?.Domains.Get<StoryEventsDom>();
        }

        public override void Do(EventUpdate update, Decision decision)
        {
            // The identifier and the character are read when the effect runs; an identifier with
            // no group is ignored by CustomEvents.
            StoryEventsDom.CustomEvents.Do(CustomEventIdentifier.GetValue(), CharacterLink.Get());
        }

        public override string GetDescriptionScript()
        {
            return null;
        }
    }
}
