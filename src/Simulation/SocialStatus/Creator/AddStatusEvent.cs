/*
 * Story effect that gives a linked character status tokens, positive for respect and negative for
 * disrespect. The constructor builds the fixed children: the character link, the token count under
 * the identifier "Strength", and a text-attribute description. Do applies the rounded count
 * through SocialStatusDom with the current update. GetSocialStatusEvents builds the same event
 * with no update, for player characters only. GetDescriptionScript renders the count as repeated
 * {Respect} or {Disrespect} tokens.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.SocialStatus.Creator
{
    using Telmetra.StarDynasties.Engine.AI.CalculationTree;
    using Telmetra.StarDynasties.Engine.Creator.Editor;
    using Telmetra.StarDynasties.Engine.Creator.Story;
    using Telmetra.StarDynasties.Engine.Creator.Story.Context;
    using Telmetra.StarDynasties.Engine.Creator.Story.Effects;
    using Telmetra.StarDynasties.Engine.Evaluator;
    using Telmetra.StarDynasties.Engine.Utility;
    using System;
    using System.Collections.Generic;

    [Serializable]
    internal class AddStatusEvent : StoryNodeEffect, ISocialStatusEventGenerator
    {
        public AddStatusEvent()
            : base(null, null)
        {
            this.Serialization.TextKeyName = "StatusEvent";
            this.Ordering = StoryNodeEffectOrdering.Earlier;

            AddFixedChild(CharacterLink = new Link<Character>("Effected Character"));
            AddFixedChild(Strength = new StoryNumberNode("Num Status Tokens", 1, -10, 10));
            Strength.Serialization.IdentifierName = "Strength";
            AddFixedChild(Description = new StoryStringNode(StringPropertySize.Small, false, null, "Description", "When the status event is applied this script has access to the full context." +
                                                                                                                 "\r\nBut it doesn't during prediction. In both cases, {Character} will resolve to " +
                                                                                                                 "\r\nthe effected character (overrides anything in current context).", null));
            Description.Serialization.Mode = SerializationMode.TextAttribute;
        }
        protected override void OnRefsUpdated()
        {
            if (Game == null)
            {
                SocialStatusDom = null;
            }
            else
            {
                SocialStatusDom = Game.Domains.Get<SocialStatusDom>();
            }
        }
        /// <summary>
        /// Math.Round's default midpoint rule rounds to even, so a strength of 2.5 gives 2 and 3.5
        /// gives 4. A null or disabled character gets nothing.
        /// </summary>
        public override void Do(EventUpdate update, Decision decision)
        {
            Character character = CharacterLink.Get();
            if (character != null && character.IsEnabled)
            {
                SocialStatusDom.AddEvent(TextKey, update, character, (int)Math.Round(Strength.GetValue()));
            }
        }
        /// <summary>
        /// Returns null when no character is linked or the rounded count is 0. Otherwise, e.g., a
        /// strength of -2.6 rounds to -3 and yields the link's script plus " gets " and three
        /// {Disrespect}.
        /// </summary>
        public override string GetDescriptionScript()
        {
            var valueAsInt = (int)Math.Round(Strength.GetValue());
            if (CharacterLink.HasValue && valueAsInt != 0)
            {
                return CharacterLink.GetDescriptionScript() + " gets " + (valueAsInt < 0 ? "{Disrespect}" : "{Respect}").Repeat(Math.Abs(valueAsInt));
            }
            return null;
        }
        /// <summary>
        /// Prediction path: the event is built with a null update, and non-player characters add
        /// nothing to the list.
        /// </summary>
        public void GetSocialStatusEvents(Character actor, List<SocialStatusEvent> eventList)
        {
            Character character = CharacterLink.Get();
            // Unlike Do, there is no IsEnabled check before the character is used.
            if (character != null && character.IsPlayerCharacter())
            {
                eventList.Add(SocialStatusEvent.Get(Game, TextKey, null, character, (int)Math.Round(Strength.GetValue())));
            }
        }
        private Link<Character> CharacterLink;
        private StoryNumberNode Strength;
        private StoryStringNode Description;
        private SocialStatusDom SocialStatusDom;
    }
}
