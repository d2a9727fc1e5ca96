/*
 * Story effect that fines the character linked as Vassal through PunishmentDom and reports the
 * fine crime's outcomes for moral judgment. CoreDom is resolved whenever references update, after
 * the inherited PunishmentDom, and is used to find the vassal's master.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.Creator.Story.Effects;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Morality;
using Telmetra.StarDynasties.Engine.Punishment;

namespace Telmetra.StarDynasties.Engine.Simulation.Punishment.Creator
{
    class DoLevyFineEffect : PunishmentDomEffect, IMoralActGenerator
    {
        private CoreDom CoreDom;
        private readonly Link<Character> VassalLink;

        public DoLevyFineEffect()
        {
            AddFixedChild(VassalLink = new Link<Character>("Vassal"));
        }

        protected override void OnRefsUpdated()
        {
            base.OnRefsUpdated();

            // CoreDom stays null while no Game is attached, and GetOutcomes relies on it being
            // set.
            CoreDom = Game == null ? null : Game.Domains.Get<CoreDom>();
        }

        public override void Do(EventUpdate update, Decision decision)
        {
            PunishmentDom.LevyFine.Do(VassalLink.Get());
        }

        public override string GetDescriptionScript()
        {
            return VassalLink.GetDescriptionScript() + " is fined";
        }

        public void GetOutcomes(Character actor, List<MoralActOutcome> outcomeList)
        {
            var victim = VassalLink.Get();
            if (PunishmentDom.LevyFine.CanBeFinedByMaster(victim)) {
                // The actor argument is not read: the outcomes are attributed to the victim's
                // master found through CoreDom traversal. They are added only when that master may
                // fine the victim.
                outcomeList.AddRange(PunishmentDom.LevyFine.LevyFineCrime.GetOutcomes(CoreDom.Traversal.GetMaster(victim), victim, null));
            }
        }
    }
}
