/*
 * Wraps handing a vassal to a target faction as a selectable character action with a fixed small
 * cost and a two-level menu path. Checking, moral weighing and execution are each forwarded to the
 * GiveVassal component of PoliticsDom, so the class holds no rules of its own.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Simulation.Claims.Panels;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Actions
{
    internal class GiveVassalAction : CharacterActionOnTargetFaction
    {
        public static readonly Cost FixedCost = Cost.AP_Small;

        public GiveVassalAction(Game game, Character actor, Faction targetFaction)
            : base(game, actor, targetFaction)
        {}

        public override string Name
        {
            get { return "Politics.GiveVassalAction"; }
        }

        public override Cost Cost
        {
            get { return FixedCost; }
        }

        public override string[] GetHierarchy()
        {
            return new[] { "Politics", "External" };
        }

        public override VisibleValidity GetValidityExt(LazyText invalidReason)
        {
            // CanGiveAway alone decides validity; the reason text is handed to it unchanged.
            return Game.Domains.Get<PoliticsDom>().GiveVassal.CanGiveAway(Actor, TargetFaction, invalidReason);
        }

        public override IEnumerable<SuggestedInfo> GetSuggestedInfo()
        {
            return new List<SuggestedInfo> { new SuggestedInfo<FactionClaimsPanel>(TargetFaction) };
        }

        public override IEnumerable<Simulation.Morality.MoralAct> GetMoralActs()
        {
            // Moral consequences are judged toward the target faction's legal leader.
            return Game.Domains.Get<PoliticsDom>().GiveVassal.GiveVassalFavour.GetMoralActs(Actor,
                                                                                            TargetFaction.
                                                                                                GetLegalLeader());
        }

        public override void Do()
        {
            // Only the target faction reaches GiveVassal.Do; the actor is not passed.
            Game.Domains.Get<PoliticsDom>().GiveVassal.Do(TargetFaction);
        }
    }
}
