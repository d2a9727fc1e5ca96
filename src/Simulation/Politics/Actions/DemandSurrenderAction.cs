/*
 * Lets a character demand that a target faction surrender, at a small action-point cost. Validity
 * and the effect come from the politics domain's SurrenderFaction component. The moral cost is
 * taken from the claims domain's shared demand crime, aimed at the target's current leader, so
 * this action is weighed morally like the other demand actions.
 */
using System.Collections.Generic;
using log4net;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Claims;
using Telmetra.StarDynasties.Engine.Simulation.Claims.Panels;
using Telmetra.StarDynasties.Engine.Simulation.Claims.Scripts;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Morality;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Actions
{
    internal class DemandSurrenderAction : CharacterActionOnTargetFaction
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof (DemandSurrenderAction));

        public static readonly Cost FixedCost = Cost.AP_Small;

        public DemandSurrenderAction(Game game, Character actor, Faction targetFaction) : base(game, actor,
            targetFaction)
        {
        }

        public override string Name => "Politics.DemandSurrenderAction";

        public override Cost Cost => FixedCost;

        public override string[] GetHierarchy()
        {
            // Grouping by target name puts every demand against one faction under the same menu
            // node.
            return new[] {"Politics", "Demands", TargetFaction.GetName(false)};
        }

        public override VisibleValidity GetValidityExt(LazyText invalidReason)
        {
            return
                Game.Domains.Get<PoliticsDom>()
                    .SurrenderFaction.CanDemand(Actor, TargetFaction, invalidReason);
        }

        public override IEnumerable<SuggestedInfo> GetSuggestedInfo()
        {
            return new List<SuggestedInfo> {new SuggestedInfo<FactionClaimsPanel>(TargetFaction)};
        }

        public override IEnumerable<MoralAct> GetMoralActs()
        {
            // Judged against the target's current leader; the vassal demand instead uses the
            // current archon.
            return
                Game.Domains.Get<ClaimsDom>()
                    .PressClaimDemand.DemandCrime.GetMoralActs(Actor,
                        TargetFaction.GetCurrentLeader());
        }

        public override void Do()
        {
            // The actor's faction comes first and the target second.
            Game.Domains.Get<PoliticsDom>()
                .SurrenderFaction.Demand(
                    Actor.GetFaction(), TargetFaction);
        }
    }
}
