/*
 * Provides a story effect that humiliates a linked character. The person who carries out the
 * humiliation is always the current ruler of the character's location. Through IMoralActGenerator
 * it also reports the moral outcomes in advance, but only when the normal-morality switch is on.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Creator.Story.Effects;
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.Simulation.Morality;

namespace Telmetra.StarDynasties.Engine.Simulation.Punishment.Creator {
    class DoHumiliateCharacterEffect : PunishmentDomEffect, IMoralActGenerator {
        readonly Link<Character> CharacterLink;
        readonly StoryBoolNode UseNormalMorality;

        /// <summary>
        /// Both nodes are fixed children. The morality switch is checked by default.
        /// </summary>
        public DoHumiliateCharacterEffect() {
            AddFixedChild(CharacterLink = new Link<Character>());
            AddFixedChild(UseNormalMorality = new StoryBoolNode("Use Normal Morality", "If set, applies the normal dishonor penalty for humiliation", true));
        }

        /// <summary>
        /// Does nothing if the link gives no character or the character has no location. Otherwise
        /// the location's ruler acts, and the checkbox decides whether normal morality applies.
        /// </summary>
        public override void Do(EventUpdate update, Decision decision) {
            var target = CharacterLink.Get();
            if (target?.Location != null) {
                PunishmentDom.TortureCharacter.DoHumiliate(target.Location.GetCurrentRuler(), target, true, UseNormalMorality.IsChecked);
            }
        }

        public override string GetDescriptionScript() {
            return Parameters.Format("Prediction.Effect.DoHumiliateCharacter", "Character", CharacterLink.GetDescriptionScript());
        }

        /// <summary>
        /// Uses the actor passed in rather than the location's ruler. Outcomes are added only when
        /// the switch is on and CanTorture allows the pair; in every other case the list is left
        /// untouched.
        /// </summary>
        public void GetOutcomes(Character actor, List<MoralActOutcome> outcomeList) {
            if (UseNormalMorality.IsChecked) {
                var target = CharacterLink.Get();
                if (PunishmentDom.TortureCharacter.CanTorture(actor, target)) {
                    outcomeList.AddRange(PunishmentDom.TortureCharacter.HumiliateCrime.GetOutcomes(actor, target, null));
                }
            }
        }

    }
}
