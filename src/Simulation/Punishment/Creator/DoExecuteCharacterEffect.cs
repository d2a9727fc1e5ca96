/*
 * Story effect that executes the linked character through PunishmentDom and, for moral judgment,
 * reports the act as a murder. MurderDom is resolved alongside the inherited PunishmentDom
 * whenever references update, and both are null while no Game is attached.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.Creator.Story.Effects;
using Telmetra.StarDynasties.Engine.MurderSys;
using Telmetra.StarDynasties.Engine.Simulation.Morality;

namespace Telmetra.StarDynasties.Engine.Simulation.Punishment.Creator
{
    class DoExecuteCharacterEffect : PunishmentDomEffect, IMoralActGenerator
    {
        private MurderDom MurderDom;
        private readonly Link<Character> CharacterLink;

        public DoExecuteCharacterEffect()
        {
            AddFixedChild(CharacterLink = new Link<Character>());
        }

        protected override void OnRefsUpdated()
        {
            base.OnRefsUpdated();

            // This runs after base.OnRefsUpdated, so PunishmentDom and MurderDom are refreshed
            // together from the same Game.
            MurderDom = Game == null ? null : Game.Domains.Get<MurderDom>();
        }

        /// <summary>
        /// The update and decision arguments are not read; only the linked character matters.
        /// </summary>
        public override void Do(EventUpdate update, Decision decision)
        {
            PunishmentDom.ExecuteCharacter.Do(CharacterLink.Get());
        }

        public override string GetDescriptionScript()
        {
            return CharacterLink.GetDescriptionScript() + " is executed by the system's ruler";
        }

        public void GetOutcomes(Character actor, List<MoralActOutcome> outcomeList)
        {
            var victim = CharacterLink.Get();
            // Outcomes come from the murder crime and are added only when the given actor may
            // execute the victim; otherwise the list is left unchanged.
            if (PunishmentDom.ExecuteCharacter.CanExecute(actor, victim)) {
                outcomeList.AddRange(MurderDom.MurderCrime.GetOutcomes(actor, victim, null));
            }
        }
    }
}
