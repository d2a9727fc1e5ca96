/*
 * Models offering a star system to another faction as an action a character can choose. The class
 * itself only fixes a name, a cost, a menu path and the claims panels to show; whether the action
 * is allowed, its moral weight and its effect all come from the GiveSystem component of the game's
 * PoliticsDom.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Simulation.Claims.Panels;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Actions
{
    internal class GiveSystemAction : CharacterActionOnTargetSystemAndFaction
    {
        /// <summary>
        /// Static, so the price can be read without building an action; the Cost property returns
        /// this same value.
        /// </summary>
        public static readonly Cost FixedCost = Cost.AP_Small;

        public GiveSystemAction(Game game, Character actor, StarSystem targetSystem, Faction targetFaction)
            : base(game, actor, targetSystem, targetFaction)
        {}

        public override string Name
        {
            get { return "Politics.GiveSystemAction"; }
        }

        public override Cost Cost
        {
            get { return FixedCost; }
        }

        public override string[] GetHierarchy()
        {
            return new[] { "Politics", "External", "Give Systems Away" };
        }

        public override VisibleValidity GetValidityExt(LazyText invalidReason)
        {
            // Validity is decided entirely by CanGive, which receives the actor, both targets and
            // the reason text.
            return Game.Domains.Get<PoliticsDom>().GiveSystem.CanGive(Actor, TargetSystem, TargetFaction, invalidReason);
        }

        public override IEnumerable<SuggestedInfo> GetSuggestedInfo()
        {
            return new List<SuggestedInfo>
           {
               new SuggestedInfo<SystemClaimsPanel>(TargetSystem),
               new SuggestedInfo<FactionClaimsPanel>(TargetFaction)
           };
        }

        public override IEnumerable<Simulation.Morality.MoralAct> GetMoralActs()
        {
            // Moral acts are weighed against the target faction's legal leader, not against the
            // faction itself.
            return Game.Domains.Get<PoliticsDom>().GiveSystem.GiveSystemFavour.GetMoralActs(Actor,
                                                                                            TargetFaction.GetLegalLeader());
        }

        public override void Do()
        {
            // Only the system and the faction are passed on; the actor takes no part in the offer.
            Game.Domains.Get<PoliticsDom>().GiveSystem.OfferSystem(TargetSystem, TargetFaction);
        }
    }
}
