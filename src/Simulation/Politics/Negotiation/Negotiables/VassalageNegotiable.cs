/*
 * VassalageNegotiable is a pooled negotiation item in which the actor's faction offers to become
 * vassal of the target's faction, and its factory builds it in both directions for the player.
 * AppendAcceptFactors first moves the actor's faction, or every faction of the actor's league,
 * into the target's league through CoreDom's masked changes, creating that league if the target
 * has none. It then adds shared utility factors and either actor-side factors or, for any other
 * evaluating character, master-side factors, including a masked Weak master claim when the target
 * holds none. Accepted applies the vassalage through PoliticsDom.OfferVassalage, and OnRelease
 * clears every cached domain before pool reuse.
 */
using System.Collections.Generic;
using log4net;
using Telmetra.StarDynasties.Engine.Simulation.Negotiation;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Actions;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Claims;
using Telmetra.StarDynasties.Engine.SocialRank;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Simulation.Claims.Components;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Simulation.Negotiation.Utility;
using Telmetra.StarDynasties.Engine.Utility;
using Telmetra.StarDynasties.Engine.Simulation.Claims.Morality;
using Telmetra.StarDynasties.Engine.Simulation.Combat;
using Telmetra.StarDynasties.Engine.Simulation.SocialStatus;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Wars.Negotiation;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.RevisedTutorial;
using Telmetra.StarDynasties.Engine.Actions;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Negotiation.Negotiables {
    /// <summary>
    /// When a House Head or Archon offers to become Vassal to another Faction.
    /// The Offerer's Faction becomes totally subsumed by the Targeted Faction.
    /// </summary>
    internal class VassalageNegotiable : Negotiable, IEndsWarNegotiable {
        // Knowledge
        private CoreDom CoreDom;
        private PoliticsDom PoliticsDom;
        private ClaimsDom ClaimsDom;
        private SocialRankDom SocialRankDom;
        private CombatDom CombatDom;
        private SocialStatusDom SocialStatusDom;

        public static VassalageNegotiable Get(Game game, Character actor, Character targetCharacter, NegotiableType negType) {
            var negotiable = DisposablePooledObject.Get(
                    () => new VassalageNegotiable(),
                    128);
            negotiable.InitializeNegotiable(game, "Politics.VassalageNegotiable", actor, targetCharacter, negType);
            // Both visibilities are raised to Medium on every fetch, since pooled instances are
            // reinitialized here.
            negotiable.ActorVisibility = MinimumImportance.Medium;
            negotiable.TargetVisibility = MinimumImportance.Medium;
            return negotiable;
        }

        public override string HelpTopic {
            get { return "vassalage"; }
        }

        protected VassalageNegotiable() {
            this.PlayerActionCost = RequestVassalageAction.FixedCost;
        }

        public override void Initialize(Game game) {
            base.Initialize(game);
            this.CoreDom = this.Game.Domains.Get<CoreDom>();
            this.PoliticsDom = this.Game.Domains.Get<PoliticsDom>();
            this.ClaimsDom = this.Game.Domains.Get<ClaimsDom>();
            this.SocialRankDom = this.Game.Domains.Get<SocialRankDom>();
            this.CombatDom = this.Game.Domains.Get<CombatDom>();
            this.SocialStatusDom = this.Game.Domains.Get<SocialStatusDom>();
        }

        protected override void OnRelease() {
            base.OnRelease();
            this.CoreDom = null;
            this.PoliticsDom = null;
            this.ClaimsDom = null;
            this.SocialRankDom = null;
            this.CombatDom = null;
            this.SocialStatusDom = null;
        }

        /// <summary>
        /// Always filed under External, named by the faction of whichever side is not the player.
        /// </summary>
        public override string[] GetActionHierarchy() {
            if (this.Actor == this.Game.PlayerCharacter)
                return new string[] { "Politics - External", this.TargetCharacter.GetFaction().GetName(true) };
            else
                return new string[] { "Politics - External", this.Actor.GetFaction().GetName(true) };
        }

        /// <summary>
        /// One vassalage per negotiation, and it cannot sit beside a surrender of the faction.
        /// </summary>
        public override bool IsCompatibleExt(Negotiable other) {
            return !(other is VassalageNegotiable) && !(other is SurrenderFactionNegotiable);
        }

        public override void Accepted(GiveContext context) {
            PoliticsDom.OfferVassalage.Accepted(Actor.GetFaction(), TargetCharacter.GetFaction(), Actor, context);
        }

        public override void AppendAcceptFactors(IList<IUtilityFactor> factorList, Character character) {
            var actorFaction = this.Actor.GetFaction();
            var targetFaction = this.TargetCharacter.GetFaction();
            var targetLeague = targetFaction.League;
            // A target with no league gets one through the masked node changes so the actor has a
            // league to join.
            if (targetLeague == null) {
                targetLeague = CoreDom.MaskedNodeChanges.CreateLeague(targetFaction);
            }

            // When the actor leads or belongs to a league, each faction of that league is moved,
            // not just the actor's faction.
            if (actorFaction.League != null) {
                foreach (var vassal in actorFaction.League.FactionList)
                    CoreDom.MaskedEdgeChanges.ChangeLeagueOfFaction(vassal, targetLeague);
            } else {
                CoreDom.MaskedEdgeChanges.ChangeLeagueOfFaction(actorFaction, targetLeague);
            }

            // These three factors are added for every evaluating character, before the
            // role-specific ones.
            SocialRankDom.RankUtilityFactor.AddTo(factorList, 1f);
            CombatDom.SafetyOfHomeSystemUtilityFactor.AddTo(factorList);
            PoliticsDom.ExpansionOpportunityUtility.AddTo(factorList);

            // Any character other than the actor takes the else branch, not only the target.
            if (character == this.Actor) {
                this.PoliticsDom.MasterRelationshipUtilityFactor.AddTo(factorList);
                this.PoliticsDom.DomainTerritoryUtility.AddTo(factorList, true); // more power, less independence
                this.SocialStatusDom.SocialStatusUtilityFactor.AddTo(factorList, "Politics.BecomeVassalStatusEvent"); // Become a Vassal to a greater power!
                this.PoliticsDom.YearsSinceMasterUtilityFactor.AddTo(factorList, this.TargetCharacter); // Less time to change allegiance, more willing to surrender
            } else {
                var targetClaims = targetFaction.Get<FactionClaims>();
                // The Weak claim is set and its utility factor added only when the target faction
                // has no master claim over the actor; an existing claim adds neither.
                if (targetClaims.GetMasterAsMasterClaimStrength(actorFaction) == ClaimStrength.None) {
                    targetClaims.SetMasterClaimMasked(actorFaction, ClaimStrength.Weak);
                    factorList.Add(this.ClaimsDom.MasterClaimsUtilityFactor);
                }
                // We don't use jealousy here because the master takes an action useful  to actor.
                PoliticsDom.TerritoryChangeUtility.AddTo(factorList, actorFaction.SystemList, character); // More land/people to rule over.
                PoliticsDom.DomainTerritoryUtility.AddTo(factorList, actorFaction.SystemList, true); // More land/people to rule over.
                PoliticsDom.VassalLimitUtilityFactor.AddTo(factorList);
                this.SocialStatusDom.SocialStatusUtilityFactor.AddTo(factorList, "Politics.FactionGainedStatusEvent"); // We gained status! Horray!
            }
        }
    }

    /// <summary>
    /// A datum for VassalageNegotiable.
    /// </summary>
    internal class VassalageNegotiableFactory : NegotiableFactory {
        private readonly PoliticsDom PoliticsDom;

        public VassalageNegotiableFactory(Game game)
            : base(game) {
            this.PoliticsDom = this.Game.Domains.Get<PoliticsDom>();
            this.GeneratesOffers = true;
            this.TutorialLock = TutorialLock.DeposeRebellionAndIndependence;
        }

        public override void AppendNegotiables(Character actor,
            Character targetCharacter,
            NegotiableType negType,
            IList<Negotiable> actList) {
            if (targetCharacter.IsCurrent() && targetCharacter.IsLeader())
                if (PoliticsDom.OfferVassalage.CanOffer(actor, targetCharacter.GetFaction(), (LazyText)null) == VisibleValidity.Valid) {
                    actList.Add(VassalageNegotiable.Get(this.Game, actor, targetCharacter, negType));
                }
        }

        /// <summary>
        /// For a leading house not the player's, both a request from its current leader and an
        /// offer from the player are appended; any other entity falls back to the base behaviour.
        /// </summary>
        public override void AppendPlayerRequests(Entity focusedEntity, IList<Negotiable> openerList) {
            var focusedHouse = focusedEntity as House;
            if (focusedHouse != null && focusedHouse.IsLeading() && !focusedHouse.IsPlayerHouse()) {
                this.AppendNegotiables(focusedHouse.GetCurrentLeader(), this.Game.PlayerCharacter, NegotiableType.Request, openerList);
                this.AppendNegotiables(this.Game.PlayerCharacter, focusedHouse.GetCurrentLeader(), NegotiableType.Offer, openerList);
            } else
                base.AppendPlayerRequests(focusedEntity, openerList);
        }

        private static ILog Log = LogManager.GetLogger(typeof(VassalageNegotiableFactory));
    }
}
