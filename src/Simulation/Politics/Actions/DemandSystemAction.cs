/*
 * Lets a character demand that the faction holding a star system hand it over, at a small
 * action-point cost. The description text is chosen from the consequence the claims domain
 * predicts for a demand from the actor to the system's current leader. The player can thus see
 * beforehand whether the demand would cause a rebellion, start a war or end one. Validity and the
 * effect go through the politics domain's GiveSystem component, while the moral cost is the claims
 * domain's shared demand crime.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Claims;
using Telmetra.StarDynasties.Engine.Simulation.Claims.Panels;
using Telmetra.StarDynasties.Engine.Simulation.Claims.Scripts;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Morality;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Actions
{
    internal class DemandSystemAction : CharacterActionOnTargetSystem
    {
        public static readonly Cost FixedCost = Cost.AP_Small;

        public DemandSystemAction(Game game, Character actor, StarSystem targetSystem) : base(game, actor,
            targetSystem)
        {
        }

        public override string Name => "Politics.DemandSystemAction";

        public override Cost Cost => FixedCost;


        /// <summary>
        /// Each predicted consequence maps to its own description key; for example, a StartWar
        /// outcome yields the War key. Any outcome other than the four listed returns null rather
        /// than a key.
        /// </summary>
        protected override string GetDescriptionScriptKey()
        {
            var outcome =
                Game.Domains.Get<ClaimsDom>().PressClaimDemand.GetDemandConsequence(Actor,
                    TargetSystem.GetCurrentLeader());
            if (outcome == DemandConsequence.ActorRebels)
                return "Politics.DemandSystemAction.IRebel.Description";
            if (outcome == DemandConsequence.TargetRebels)
                return "Politics.DemandSystemAction.TheyRebel.Description";
            if (outcome == DemandConsequence.StartWar)
                return "Politics.DemandSystemAction.War.Description";
            if (outcome == DemandConsequence.EndWar)
                return "Politics.DemandSystemAction.EndWar.Description";
            return null;
        }

        public override string[] GetHierarchy()
        {
            // Grouping under the owning faction's name places this demand beside the other demands
            // against that faction rather than under the system.
            return new[] {"Politics", "Demands", TargetSystem.Faction.GetName(false)};
        }

        public override IEnumerable<Character> GetRelatedCharacters()
        {
            // Lists the owning faction's current leader as the one character this demand involves.
            return new List<Character> {TargetSystem.Faction.GetCurrentLeader()};
        }

        public override VisibleValidity GetValidityExt(LazyText invalidReason)
        {
            return
                Game.Domains.Get<PoliticsDom>()
                    .GiveSystem.CanDemand(Actor, TargetSystem, invalidReason);
        }

        public override IEnumerable<SuggestedInfo> GetSuggestedInfo()
        {
            var list = new List<SuggestedInfo>();
            list.Add(new SuggestedInfo<SystemClaimsPanel>(TargetSystem));
            // This entry is built without a panel type and points at the owning faction rather
            // than the system.
            list.Add(new SuggestedInfo(TargetSystem.Faction));
            return list;
        }

        public override IEnumerable<MoralAct> GetMoralActs()
        {
            return
                Game.Domains.Get<ClaimsDom>()
                    .PressClaimDemand.DemandCrime.GetMoralActs(Actor, TargetSystem.GetCurrentLeader());
        }

        public override void Do()
        {
            // Only the actor's faction and the system are passed; the owning faction is not given
            // separately.
            Game.Domains.Get<PoliticsDom>()
                .GiveSystem.DemandSystem(
                    Actor.GetFaction(), TargetSystem);
        }
    }
}
