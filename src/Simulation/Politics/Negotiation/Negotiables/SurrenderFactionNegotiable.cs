/*
 * SurrenderFactionNegotiable is a pooled negotiation item in which the actor's faction surrenders
 * to the target's faction, and its factory offers it only when the surrender action validates. Get
 * takes an instance from DisposablePooledObject and initializes it. Initialize caches the domains
 * the item reads, and OnRelease clears most of them before the instance returns for reuse.
 * AppendAcceptFactors first merges the factions through PoliticsDom's masked API, then appends
 * utility factors chosen by whether the evaluating character is the actor or the target. Accepted
 * performs the surrender through PoliticsDom.
 */
using Telmetra.StarDynasties.Engine.Simulation.Negotiation;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Actions;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using System;
using Telmetra.StarDynasties.Engine.Simulation.Claims.Components;
using Telmetra.StarDynasties.Engine.Utility;
using Telmetra.StarDynasties.Engine.Simulation.Negotiation.Utility;
using Telmetra.StarDynasties.Engine.Claims;
using Telmetra.StarDynasties.Engine.SocialRank;
using Telmetra.StarDynasties.Engine.Simulation.Combat;
using Telmetra.StarDynasties.Engine.Simulation.SocialStatus;
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Wars.Negotiation;
using Telmetra.StarDynasties.Engine.RevisedTutorial;
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.Actions;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Negotiation.Negotiables {
	/// <summary>
	/// When a House Head or Archon surrenders their Faction.
	/// The Faction becomes totally subsumed by the Targeted Faction.
	/// </summary>
	internal class SurrenderFactionNegotiable : Negotiable, IEndsWarNegotiable {
		// Knowledge
		private PoliticsDom PoliticsDom;
		private ClaimsDom ClaimsDom;
		private SocialRankDom SocialRankDom;
		private CombatDom CombatDom;
		private SocialStatusDom SocialStatusDom;
		private CoreDom CoreDom;

		/// <summary>
		/// Instances come from the pool, so every caller must go through this method rather than
		/// the protected constructor.
		/// </summary>
		public static SurrenderFactionNegotiable Get(Game game, Character actor, Character targetCharacter, NegotiableType negType) {
			var negotiable = DisposablePooledObject.Get(
					() => new SurrenderFactionNegotiable(),
					128);
			// Sets name, parties and type on the reused instance each time it is taken.
			negotiable.InitializeNegotiable(game, "Politics.SurrenderFactionNegotiable", actor, targetCharacter, negType);
			return negotiable;
		}

		public override string HelpTopic {
			get { return "surrender"; }
		}

		protected SurrenderFactionNegotiable() {
			// Set only in the constructor, so the cost persists across pool reuses and is not
			// touched by OnRelease.
			this.PlayerActionCost = RequestSurrenderAction.FixedCost;
		}

		public override void Initialize(Game game) {
			base.Initialize(game);
			this.PoliticsDom = this.Game.Domains.Get<PoliticsDom>();
			this.ClaimsDom = this.Game.Domains.Get<ClaimsDom>();
			this.SocialRankDom = this.Game.Domains.Get<SocialRankDom>();
			this.CombatDom = this.Game.Domains.Get<CombatDom>();
			this.SocialStatusDom = this.Game.Domains.Get<SocialStatusDom>();
			this.CoreDom = this.Game.Domains.Get<CoreDom>();
		}

		protected override void OnRelease() {
			base.OnRelease();
			this.PoliticsDom = null;
			this.ClaimsDom = null;
			this.SocialRankDom = null;
			this.CombatDom = null;
			this.SocialStatusDom = null;
		}

		/// <summary>
		/// With the player as actor, the item is filed under Internal when the player is direct or
		/// indirect master of the target; otherwise the actor's mastery by the player decides, and
		/// the name shown is the domain of whichever side is not the player.
		/// </summary>
		public override string[] GetActionHierarchy() {
			if(this.Actor == this.Game.PlayerCharacter) {
				if (CoreDom.Traversal.IsDirectOrIndirectMaster(this.Game.PlayerCharacter, this.TargetCharacter))
					return new string[] { "Politics - Internal", CoreDom.Traversal.GetName(this.TargetCharacter.House.GetDomain(), true) };
				else
					return new string[] { "Politics - External", CoreDom.Traversal.GetName(this.TargetCharacter.House.GetDomain(), true) };
			} else if (CoreDom.Traversal.IsDirectOrIndirectMaster(this.Game.PlayerCharacter, this.Actor)) {
					return new string[] { "Politics - Internal", CoreDom.Traversal.GetName(this.Actor.House.GetDomain(), true) };
			} else {
				return new string[] { "Politics - External", CoreDom.Traversal.GetName(this.Actor.House.GetDomain(), true) };
			}
		}

		/// <summary>
		/// Stops a second surrender item from joining the same negotiation.
		/// </summary>
		public override bool IsCompatibleExt(Negotiable other) {
			return !(other is SurrenderFactionNegotiable);
		}

		public override void Accepted(GiveContext context) {
			PoliticsDom.SurrenderFaction.Do(Actor.GetFaction(), TargetCharacter.GetFaction(), Actor, context);
		}

		public override void AppendAcceptFactors(IList<IUtilityFactor> factorList, Character character) {
			var actorFaction = this.Actor.GetFaction();
			var targetFaction = this.TargetCharacter.GetFaction();
			// A master faction surrenders every system of its league, read through the masked
			// traversal; otherwise only its own systems count.
			IList<StarSystem> systems = (actorFaction.IsMasterFaction()) ? CoreDom.MaskedTraversal.GetSystems(actorFaction.League) : actorFaction.SystemList;

			// Applied before any factor is added, so the factors below are computed after the
			// merge.
			PoliticsDom.Faction.MergeMasked(targetFaction, actorFaction);

			SocialRankDom.RankUtilityFactor.AddTo(factorList, 1f);

			if (character == this.Actor) {
				this.PoliticsDom.MasterRelationshipUtilityFactor.AddTo(factorList, 1f); // We gain a very important master? OFC!
				this.SocialStatusDom.SocialStatusUtilityFactor.AddTo(factorList, "Politics.SurrenderedFactionStatusEvent"); // Oh no, we lost all status! What a shame!
				this.PoliticsDom.YearsSinceMasterUtilityFactor.AddTo(factorList, this.TargetCharacter); // Less time to change allegiance, more willing to surrender
				// The actor's territory change is judged on a pooled copy of the systems without
				// the actor's home system, leaving the shared list unchanged.
				using(var _systems = PooledList<StarSystem>.Get(systems.Count)) { // we need to take our home system back...
					_systems.AddFromList(systems);
					if(character == this.Actor)
						_systems.Remove(Actor.GetHomeSystem());
					PoliticsDom.TerritoryChangeUtility.AddTo(factorList, _systems, this.TargetCharacter);
				}
			} if (character == this.TargetCharacter) {
				PoliticsDom.TerritoryChangeUtility.AddTo(factorList, systems, character);
				PoliticsDom.DomainTerritoryUtility.AddTo(factorList, systems, true); // More land/people to rule over.
				this.SocialStatusDom.SocialStatusUtilityFactor.AddTo(factorList, "Politics.SystemGainedStatusEvent"); // We gained status! Horray!
				PoliticsDom.VassalLimitUtilityFactor.AddTo(factorList);
			}
			// These three factors are added for every evaluating character, actor, target or
			// other.
			this.CombatDom.SafetyOfHomeSystemUtilityFactor.AddTo(factorList);
			this.ClaimsDom.ChangeOwningClaimUtilityFactor.AddTo(factorList, systems); // Want/unwilling to stop hounding them for their land
			PoliticsDom.ExpansionOpportunityUtility.AddTo(factorList);
			(systems as IDisposable)?.Dispose();
		}
	}

	/// <summary>
	/// A datum for SurrenderFactionNegotiable.
	/// </summary>
	internal class SurrenderFactionNegotiableFactory : NegotiableFactory {
		private readonly PoliticsDom PoliticsDom;

		public SurrenderFactionNegotiableFactory(Game game)
			: base(game) {
			this.PoliticsDom = this.Game.Domains.Get<PoliticsDom>();
			// GeneratesOffers is enabled and the item is gated by the tutorial lock that covers
			// depose, rebellion and independence.
			this.GeneratesOffers = true;
			this.TutorialLock = TutorialLock.DeposeRebellionAndIndependence;
		}

		public override void AppendNegotiables(Character actor,
			Character targetCharacter,
			NegotiableType negType,
			IList<Negotiable> actList) {
			// Only a current leader can receive a surrender, and then only when CanOffer reports
			// Valid for the actor against that leader's faction.
			if (targetCharacter.IsCurrent() && targetCharacter.IsLeader())
				if(PoliticsDom.SurrenderFaction.CanOffer(actor, targetCharacter.GetFaction(), null) == VisibleValidity.Valid) {
					actList.Add(SurrenderFactionNegotiable.Get(this.Game, actor, targetCharacter, negType));
				}
		}

		/// <summary>
		/// The focused character or the current head of a focused leading house is set up as the
		/// actor surrendering to the player; focusing the player or the player's house adds
		/// nothing.
		/// </summary>
		public override void AppendPlayerRequests(Entity focusedEntity, IList<Negotiable> openerList) {
			var focusedCharacter = focusedEntity as Character;
			if (focusedCharacter != null && !focusedCharacter.IsPlayerCharacter())
				this.AppendNegotiables(focusedCharacter, this.Game.PlayerCharacter, NegotiableType.Request, openerList);

			var focusedHouse = focusedEntity as House;
			if (focusedHouse != null && focusedHouse.IsLeading() && !focusedHouse.IsPlayerHouse())
				this.AppendNegotiables(focusedHouse.GetCurrentHead(), this.Game.PlayerCharacter, NegotiableType.Request, openerList);
		}
	}
}
