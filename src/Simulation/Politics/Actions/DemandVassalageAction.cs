/*
 * Lets a character demand that a target faction accept vassalage, at a small action-point cost.
 * Validity and the effect both go through the Demand entry points of the politics domain's
 * OfferVassalage component. The moral cost is the claims domain's shared demand crime, aimed at
 * the target's current leader.
 */
using System.Collections.Generic;
using log4net;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Claims;
using Telmetra.StarDynasties.Engine.Simulation.Claims.Panels;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Morality;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Actions
{
    internal class DemandVassalageAction : CharacterActionOnTargetFaction
    {
        public static readonly Cost FixedCost = Cost.AP_Small;

        public DemandVassalageAction(Game game, Character actor, Faction targetFaction) : base(game, actor,
            targetFaction)
        {
        }

        public override string Name => "Politics.DemandVassalageAction";

        public override Cost Cost => FixedCost;

        public override string[] GetHierarchy()
        {
            // The target's own name is the last menu node, so this demand groups with the other
            // demands against that faction.
            return new[] { "Politics", "Demands", TargetFaction.GetName(false) };
        }


        public override VisibleValidity GetValidityExt(LazyText invalidReason)
        {
            return Game.Domains.Get<PoliticsDom>().OfferVassalage.CanDemand(Actor, TargetFaction, invalidReason);
        }

        public override IEnumerable<SuggestedInfo> GetSuggestedInfo()
        {
            return new List<SuggestedInfo> { new SuggestedInfo<FactionClaimsPanel>(TargetFaction) };
        }

        public override IEnumerable<MoralAct> GetMoralActs()
        {
            // Judged against the current leader, as the surrender demand is, rather than against
            // the archon.
            return Game.Domains.Get<ClaimsDom>().PressClaimDemand.DemandCrime.GetMoralActs(Actor,
                TargetFaction.GetCurrentLeader());
        }

        public override void Do()
        {
            // The actor's faction is passed first and the target second, matching the other demand
            // actions.
            Game.Domains.Get<PoliticsDom>()
                .OfferVassalage.Demand(
                    Actor.GetFaction(), TargetFaction);
        }
    }
}
