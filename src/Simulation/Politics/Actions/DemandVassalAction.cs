/*
 * Lets a character demand a vassal faction from the target, at a small action-point cost, through
 * the politics domain's GiveVassal component. The moral cost reuses the claims domain's shared
 * demand crime but is aimed at the target's current archon, not its leader.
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
    internal class DemandVassalAction : CharacterActionOnTargetFaction
    {

        public static readonly Cost FixedCost = Cost.AP_Small;

        public DemandVassalAction(Game game, Character actor, Faction targetFaction) : base(game, actor,
            targetFaction)
        {
        }

        public override string Name => "Politics.DemandVassalAction";

        public override Cost Cost => FixedCost;

        public override string[] GetHierarchy()
        {
            // Grouping uses the name of the target's league rather than the faction's own name,
            // unlike the surrender and vassalage demands.
            return new[] {"Politics", "Demands", TargetFaction.League.Name};
        }


        public override VisibleValidity GetValidityExt(LazyText invalidReason)
        {
            return Game.Domains.Get<PoliticsDom>().GiveVassal.CanDemand(Actor, TargetFaction, invalidReason);
        }

        public override IEnumerable<SuggestedInfo> GetSuggestedInfo()
        {
            return new List<SuggestedInfo> {new SuggestedInfo<FactionClaimsPanel>(TargetFaction)};
        }

        public override IEnumerable<MoralAct> GetMoralActs()
        {
            // Judged against the current archon, whereas the surrender and vassalage demands use
            // the current leader.
            return Game.Domains.Get<ClaimsDom>().PressClaimDemand.DemandCrime.GetMoralActs(Actor,
                TargetFaction.GetCurrentArchon());
        }

        public override void Do()
        {
            // The actor's faction comes first and the demanded faction second.
            Game.Domains.Get<PoliticsDom>()
                .GiveVassal.DemandVassal(
                    Actor.GetFaction(), TargetFaction);
        }
    }
}
