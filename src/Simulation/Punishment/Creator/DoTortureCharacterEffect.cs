/*
 * Story effect that nerve-whips the linked character through PunishmentDom. Its Use Normal
 * Morality flag decides two things: whether Do applies the usual dishonor penalty, and whether
 * GetOutcomes reports any torture outcomes at all. With the flag unchecked, the effect carries no
 * moral outcomes.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.Creator.Story.Effects;
using Telmetra.StarDynasties.Engine.Simulation.Morality;
using Telmetra.StarDynasties.Engine.Punishment;

namespace Telmetra.StarDynasties.Engine.Simulation.Punishment.Creator
{
    class DoTortureCharacterEffect : PunishmentDomEffect, IMoralActGenerator
    {
        private readonly Link<Character> CharacterLink;
        private readonly StoryBoolNode UseNormalMorality;

        public DoTortureCharacterEffect()
        {
            AddFixedChild(CharacterLink = new Link<Character>());
            // The flag is a fixed child node, so it is set in the story editor like the character
            // link.
            AddFixedChild(UseNormalMorality = new StoryBoolNode("Use Normal Morality", "If set, applies the normal dishonor penalty for nerve whipping"));
        }

        public override void Do(EventUpdate update, Decision decision)
        {
            // The flag's current state is passed straight to the torture so the penalty matches
            // what GetOutcomes reports.
            PunishmentDom.TortureCharacter.Do(CharacterLink.Get(), UseNormalMorality.IsChecked);
        }

        public override string GetDescriptionScript()
        {
            return CharacterLink.GetDescriptionScript() + " is nerve whipped by their system's ruler";
        }

        public void GetOutcomes(Character actor, List<MoralActOutcome> outcomeList)
        {
            // With the flag off, nothing is appended. With it on, outcomes are added only if this
            // actor may torture the victim.
            if (UseNormalMorality.IsChecked) {
                var victim = CharacterLink.Get();
                if (PunishmentDom.TortureCharacter.CanTorture(actor, victim)) {
                    outcomeList.AddRange(PunishmentDom.TortureCharacter.TortureCrime.GetOutcomes(actor, victim, null));
                }
            }
        }
    }
}
