/*
 * Models one star system passing from the actor's faction to the target character's faction, worth
 * a favour of strength 2 when accepted outright. The factory creates these deals for AI pairs,
 * offering one negotiable per system that passes the per-system check, and for the player:
 * requests to other owners and offers to valid receiving factions. Equality and hashing include
 * StarSystem, so one deal can hold several gifts only if IsCompatibleExt allows them, and it
 * rejects gifts of the same or nearby systems. AppendAcceptFactors masks the ownership change and
 * claim changes before collecting utility factors. Accepted performs the transfer through
 * PoliticsDom.GiveSystem.
 */
using System;
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Claims;
using Telmetra.StarDynasties.Engine.EconomySys;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.ProximitySys;
using Telmetra.StarDynasties.Engine.Simulation.Claims.Components;
using Telmetra.StarDynasties.Engine.Simulation.Combat;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Military;
using Telmetra.StarDynasties.Engine.Simulation.Morality;
using Telmetra.StarDynasties.Engine.Simulation.Negotiation;
using Telmetra.StarDynasties.Engine.Simulation.Negotiation.Utility;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Scripts;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Wars.Components;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Wars.Negotiation;
using Telmetra.StarDynasties.Engine.Simulation.SocialStatus;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.RevisedTutorial;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Actions ;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Actions;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Negotiation.Negotiables
{
	internal class RevisedGiveSystemNegotiable : Negotiable
	{
		private CoreDom CoreDom ;
		private PoliticsDom PoliticsDom ;
		private ClaimsDom ClaimsDom ;
		private CombatDom CombatDom ;
		private EconomyDom EconomyDom ;
		private MilitaryDom MilitaryDom ;
		private SocialStatusDom SocialStatusDom ;

		/// <summary>
		/// StarSystem is set before InitializeNegotiable. The visibilities are set to Medium again
		/// after it, so they end at Medium whatever that call assigns.
		/// </summary>
		public static RevisedGiveSystemNegotiable Get ( Game game , Character actor , Character targetCharacter , NegotiableType negType , StarSystem starSystem )
		{
			RevisedGiveSystemNegotiable negotiable = DisposablePooledObject.Get ( ( ) => new RevisedGiveSystemNegotiable ( ) ) ;
			negotiable.StarSystem = starSystem ;

			negotiable.InitializeNegotiable ( game , "Politics.GiveSystemNegotiable" , actor , targetCharacter , negType ) ;
			negotiable.ActorVisibility = MinimumImportance.Medium ;
			negotiable.TargetVisibility = MinimumImportance.Medium ;

			return negotiable ;
		}

		/// <summary>
		/// The system being given. It is saved with the negotiable and is only set through Get or
		/// cleared by OnRelease.
		/// </summary>
		[PersistableProperty]
		public StarSystem StarSystem { get ; private set ; }

		public override bool IsFavourIfOutrightAccept
		{
			get
			{
				return true ;
			}
		}

		public override int FavourStrength
		{
			get
			{
				return 2 ;
			}
		}

		/// <summary>
		/// Fixes the player's action cost for every instance, including pooled ones reused by Get.
		/// </summary>
		protected RevisedGiveSystemNegotiable ( )
		{
			ActorVisibility = TargetVisibility = MinimumImportance.Medium ;

			PlayerActionCost = GiveSystemAction.FixedCost ;
		}

		/// <summary>
		/// The cast runs only after base.Equals matches, and the two deals must then name the same
		/// system.
		/// </summary>
		public override bool Equals ( object obj )
		{
			return base.Equals ( obj ) && ( ( RevisedGiveSystemNegotiable ) obj ).StarSystem == StarSystem ;
		}

		/// <summary>
		/// Folds StarSystem into the base hash as hash * 23 + systemHash, with unchecked overflow.
		/// A null system keeps the base hash, which agrees with Equals.
		/// </summary>
		public override int GetHashCode ( )
		{
			int hash = base.GetHashCode ( ) ;
			if ( StarSystem != null )
			{
				hash = unchecked ( hash * 23 + StarSystem.GetHashCode ( ) ) ;
			}

			return hash;
		}

		public override void Initialize ( Game game )
		{
			base.Initialize ( game ) ;

			CoreDom = Game.Domains.Get <CoreDom> ( ) ;
			PoliticsDom = Game.Domains.Get <PoliticsDom> ( ) ;
			ClaimsDom = Game.Domains.Get <ClaimsDom> ( ) ;
			CombatDom = Game.Domains.Get <CombatDom> ( ) ;
			EconomyDom = Game.Domains.Get <EconomyDom> ( ) ;
			MilitaryDom = Game.Domains.Get <MilitaryDom> ( ) ;
			SocialStatusDom = Game.Domains.Get <SocialStatusDom> ( ) ;
		}

		protected override void OnRelease ( )
		{
			base.OnRelease ( ) ;
			StarSystem = null ;

			PoliticsDom = null ;
			ClaimsDom = null ;
			CombatDom = null ;
			EconomyDom = null ;
			MilitaryDom = null ;
			SocialStatusDom = null ;
		}

		/// <summary>
		/// Returns false when another system gift in the deal names the same or a nearby system, or
		/// when the other term is a surrender. It also returns false while the actor's faction is
		/// explicitly at war with the target's faction, unless the other term ends the war.
		/// </summary>
		public override bool IsCompatibleExt ( Negotiable other )
		{
			RevisedGiveSystemNegotiable giveSystem = other as RevisedGiveSystemNegotiable ;
			if ( giveSystem != null )
			{
				if ( giveSystem.StarSystem == StarSystem || giveSystem.StarSystem.Get <StarProximity> ( ).IsNearbyTo ( StarSystem ) )
				{
					return false ;
				}
			}

			if ( other is SurrenderFactionNegotiable )
			{
				return false ;
			}

			if ( ! ( other is IEndsWarNegotiable ) && Actor.GetFaction ( ).Get <FactionWars> ( ).IsExplicitlyAtWarWith ( TargetCharacter.GetFaction ( ) ) )
			{
				return false ;
			}

			return true;
		}

		/// <summary>
		/// Looks at the non-player party: the target when the player acts, the actor otherwise. The
		/// action is internal when the player is that party's direct or indirect master and
		/// external otherwise, and is named after that party's house domain.
		/// </summary>
		public override string[] GetActionHierarchy ( )
		{
			if ( Actor == Game.PlayerCharacter )
			{
				if ( CoreDom.Traversal.IsDirectOrIndirectMaster ( Game.PlayerCharacter , TargetCharacter ) )
				{
					return new string [ ] {
						"Politics - Internal" ,
						CoreDom.Traversal.GetName ( TargetCharacter.House.GetDomain ( ) , true )
					} ;
				}
				return new string [ ] {
					"Politics - External" ,
					CoreDom.Traversal.GetName ( TargetCharacter.House.GetDomain ( ) , true )
				} ;
			}
			if ( CoreDom.Traversal.IsDirectOrIndirectMaster ( Game.PlayerCharacter , Actor) )
			{
				return new string [ ] {
					"Politics - Internal" ,
					CoreDom.Traversal.GetName ( Actor.House.GetDomain ( ) , true )
				} ;
			}
			return new string [ ] {
				"Politics - External" ,
				CoreDom.Traversal.GetName ( Actor.House.GetDomain ( ) , true )
			} ;
		}

		public override void ExtendAccepted ( EventUpdate update )
		{
			base.ExtendAccepted ( update ) ;

			update.AddRelatedCharacter ( StarSystem.GetCurrentRuler ( ) , MinimumImportance.Medium , null ) ;
			// Adds the system's current ruler to the acceptance update and switches its importance
			// algorithm to MinimumTwo.
			update.ImportanceAlgorithm = UpdateImportanceAlgo.MinimumTwo ;
		}

		public override void Accepted ( GiveContext context )
		{
			PoliticsDom.GiveSystem.Do ( StarSystem , TargetCharacter.GetFaction ( ) , Actor , context ) ;
		}

		public override void AppendAcceptFactors ( IList <IUtilityFactor> factorList , Character character )
		{
			Faction actorFaction = Actor.GetFaction ( ) ;
			Faction targetFaction = TargetCharacter.GetFaction ( ) ;

			// Transfers the system in the masked state first, so every factor below is computed
			// with the target faction owning it.
			CoreDom.MaskedEdgeChanges.ChangeFactionOfStarSystem ( StarSystem , targetFaction ) ;

			FactionClaims actorClaims = actorFaction.Get <FactionClaims> ( ) ;
			ClaimStrength ownerClaimStrength = actorClaims.GetOwningClaimStrength ( StarSystem ) ;
			// Claims change only if the actor's faction holds an owning claim on the system.
			// Without one, no claim factor is added for anyone.
			if ( ownerClaimStrength != ClaimStrength.None )
			{
				FactionClaims targetClaims = targetFaction.Get <FactionClaims> ( ) ;
				// The receiving leader gains a weak claim only when their faction had none. An
				// existing claim of any strength is left untouched.
				if ( character == TargetCharacter )
				{
					// Make weak claims to the factions that gain for free.
					if ( targetClaims.GetOwningClaimStrength ( StarSystem ) == ClaimStrength.None )
					{
						targetClaims.SetOwningClaimMasked ( StarSystem , ClaimStrength.Weak ) ;
						ClaimsDom.ChangeOwningClaimUtilityFactor.AddTo ( factorList , StarSystem ) ;
					}
				}
				else
				{
					// Claims go down.
					actorClaims.SetOwningClaimMasked ( StarSystem , ( ClaimStrength ) ( ( int ) ownerClaimStrength - 1 ) ) ;
					ClaimsDom.ChangeOwningClaimUtilityFactor.AddTo ( factorList , StarSystem ) ;
				}
			}

			// Each side values the alliance with the other party: the actor values the target and
			// everyone else values the actor.
			if ( character == Actor )
			{
				PoliticsDom.AllyValueUtilityFactor.AddTo ( factorList , TargetCharacter ) ;
			}
			else
			{
				PoliticsDom.AllyValueUtilityFactor.AddTo ( factorList , Actor ) ;
			}

			// Safety, system ownership, territory, vassal limit and expansion factors apply to
			// every evaluator with weight 1. Ownership is scored as a gain or loss relative to the
			// target faction.
			CombatDom.SafetyOfHomeSystemUtilityFactor.AddTo ( factorList , 1 ) ;
			PoliticsDom.SystemOwnershipUtility.AddTo ( factorList , StarSystem , SystemOwnershipUtility.TextType.GainLoss , targetFaction , 1 ) ;
			PoliticsDom.DomainTerritoryUtility.AddTo ( factorList , StarSystem , true , 1 ) ;
			PoliticsDom.VassalLimitUtilityFactor.AddTo ( factorList , 1 ) ;
			PoliticsDom.ExpansionOpportunityUtility.AddTo ( factorList , 1 ) ;

			// A status factor is added only when GiveSystem reports the loss or gain affects the
			// leader's status. The actor can only get the lost event and the target only the
			// gained one.
			if ( character == Actor && GiveSystem.IsLosingLeaderLosingStatus ( StarSystem , targetFaction ) )
			{
				SocialStatusDom.SocialStatusUtilityFactor.AddTo ( factorList , "Politics.SystemLostStatusEvent" , 1 ) ;
			}
			else if ( character == TargetCharacter && GiveSystem.IsGainingLeaderGainingStatus ( StarSystem , targetFaction ) )
			{
				SocialStatusDom.SocialStatusUtilityFactor.AddTo ( factorList , "Politics.SystemGainedStatusEvent" , 1 ) ;
			}
		}

		public override IList <MoralAct> AppendAcceptFavourMoralActs ( IList <MoralAct> moralActList )
		{
			// Appends the favour acts for actor and target to the caller's list and returns that
			// same list.
			foreach ( MoralAct act in (IEnumerable <MoralAct>) PoliticsDom.GiveSystem.GiveSystemFavour.GetMoralActs ( Actor , TargetCharacter , null ) )
			{
				moralActList.Add ( act ) ;
			}

			return moralActList ;
		}

		protected override void PopulateTextGenerationDictionary ( Dictionary <string , object> textDictionary )
		{
			base.PopulateTextGenerationDictionary ( textDictionary ) ;
			// Exposes the system to text generation under the key "StarSystem".
			textDictionary [ "StarSystem" ] = StarSystem ;
		}
	}

	/// <summary>
	/// Generates offers and favour requests between characters, plus player-facing requests through
	/// AppendPlayerRequests, behind the depose, rebellion and independence tutorial lock.
	/// </summary>
	internal class RevisedGiveSystemNegotiableFactory : NegotiableFactory
	{
		private readonly PoliticsDom PoliticsDom ;
		private readonly VisibilityDom VisibilityDom ;

		public RevisedGiveSystemNegotiableFactory ( Game game )
			: base ( game )
		{
			PoliticsDom = Game.Domains.Get <PoliticsDom> ( ) ;
			VisibilityDom = Game.Domains.Get <VisibilityDom> ( ) ;

			GeneratesOffers = true ;
			GeneratesFavourRequests = true ;

			TutorialLock = TutorialLock.DeposeRebellionAndIndependence ;
		}

		public override void AppendNegotiables ( Character actor , Character targetCharacter , NegotiableType negType , IList <Negotiable> actList )
		{
			// && binds tighter than ||, so this passes from tick 2 on, or for a shared non-null
			// league, or when the actor is the player, or when the target is the player and the
			// type is neither Offer nor FavourRequest. For example, at tick 1 an AI actor making
			// an Offer to the player passes only if both share a league.
			if ( Game.Galaxy.CurrentTime.Tick >= 2 ||
				actor.GetLeague ( ) != null && actor.GetLeague ( ) == targetCharacter.GetLeague ( ) ||
				actor.IsPlayerCharacter ( ) || targetCharacter.IsPlayerCharacter ( ) && negType != NegotiableType.Offer && negType != NegotiableType.FavourRequest )
			{
				// A favour request also needs a favour strength of at least 2 for target and
				// actor, the same as this negotiable's FavourStrength.
				if ( PoliticsDom.GiveSystem.CanGive ( actor , null ) == VisibleValidity.Valid && targetCharacter.IsLeader ( ) && targetCharacter.IsCurrent ( ) &&
					( negType != NegotiableType.FavourRequest || MoralityDom.GetStrengthOfFavoursThatCanBeCalledInBy ( targetCharacter , actor ) >= 2 ) )
				{
					Faction actorFaction = actor.GetFaction ( ) ;
					Faction targetFaction = targetCharacter.GetFaction ( ) ;

					// Adds one negotiable per system of the actor's faction that passes the
					// per-system check toward the target faction, so a faction with three valid
					// systems yields three.
					for ( int i = 0 ; i < actorFaction.SystemList.Count ; i++ )
					{
						var starSystem = actorFaction.SystemList [ i ] ;
						if ( PoliticsDom.GiveSystem.CanGive ( actor , starSystem , targetFaction , null , true ) == VisibleValidity.Valid )
						{
							actList.Add ( RevisedGiveSystemNegotiable.Get ( Game , actor , targetCharacter , negType , starSystem ) ) ;
						}
					}
				}
			}
		}

		/// <summary>
		/// Runs the per-entity overload for every visible star system in the galaxy.
		/// </summary>
		public override void AppendPlayerRequests ( IList <Negotiable> openerList )
		{
			IList<StarSystem> systemList =  this.Game.Galaxy.AllStarSystemList ;
			for ( int i = 0 ; i < systemList.Count ; i++ )
			{
				if ( VisibilityDom.IsVisible ( systemList [ i ] ) )
				{
					AppendPlayerRequests ( systemList [ i ] , openerList ) ;
				}
			}
		}

		public override void AppendPlayerRequests ( Entity focusedEntity , IList <Negotiable> openerList )
		{
			// Anything that is not a star system, or is an unpopulated one, produces nothing.
			StarSystem system = ( focusedEntity as StarSystem ) ;

			if ( system != null && system.IsPopulated ( ) )
			{
				Character owner = system.GetCurrentLeader ( ) ;

				// If someone else leads the system, the player may request it from them for the
				// player's faction. If the player leads it, the player gets an offer to the
				// current leader of each valid target faction that passes the check.
				if ( owner != Game.PlayerCharacter )
				{
					if ( PoliticsDom.GiveSystem.CanGive ( owner , system , Game.PlayerCharacter.GetFaction ( ) , null , false ) == VisibleValidity.Valid )
					{
						openerList.Add ( RevisedGiveSystemNegotiable.Get ( Game , owner , Game.PlayerCharacter , NegotiableType.Request , system ) ) ;
					}
				}
				else
				{
					foreach ( Faction faction in PoliticsDom.GiveSystem.GetValidTargets ( system ) )
					{
						if ( PoliticsDom.GiveSystem.CanGive ( Game.PlayerCharacter , system , faction , null , false ) == VisibleValidity.Valid )
						{
							openerList.Add ( RevisedGiveSystemNegotiable.Get ( Game , Game.PlayerCharacter , faction.GetCurrentLeader ( ) , NegotiableType.Offer , system ) ) ;
						}
					}
				}
			}
		}
	}
}
