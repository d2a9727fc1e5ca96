/*
 * Story effect that exiles the linked character through PunishmentDom and reports the exile
 * crime's outcomes for moral judgment. It needs no domain beyond the inherited PunishmentDom.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.Creator.Story.Effects;
using Telmetra.StarDynasties.Engine.Simulation.Morality;

namespace Telmetra.StarDynasties.Engine.Simulation.Punishment.Creator
{
    class DoExileCharacterEffect : PunishmentDomEffect, IMoralActGenerator
    {
        private readonly Link<Character> CharacterLink;

        public DoExileCharacterEffect()
        {
            AddFixedChild(CharacterLink = new Link<Character>());
        }

        /// <summary>
        /// The update and decision arguments are not read.
        /// </summary>
        public override void Do(EventUpdate update, Decision decision)
        {
            PunishmentDom.ExileCharacter.Do(CharacterLink.Get());
        }

        public override string GetDescriptionScript()
        {
            return CharacterLink.GetDescriptionScript() + " is exiled by their system's ruler";
        }

        public void GetOutcomes(Character actor, List<MoralActOutcome> outcomeList)
        {
            var victim = CharacterLink.Get();
            // Outcomes are appended only when this actor may exile the victim; in every other case
            // the caller's list is left as it was.
            if (PunishmentDom.ExileCharacter.CanExileCharacter(actor, victim)) {
                outcomeList.AddRange(PunishmentDom.ExileCharacter.ExileCharacterCrime.GetOutcomes(actor, victim, null));
            }
        }
    }
}
