/*
 * Models one party handing a vassal faction (Faction) over to the target character's faction,
 * worth a favour of strength 3 when accepted outright. Get takes a pooled instance, sets Faction
 * and the visibilities, and OnRelease clears them again. Equality and hashing include Faction, so
 * gifts of different vassals between the same pair stay distinct. AppendAcceptFactors first
 * applies masked league changes and then collects utility factors for the evaluating character.
 * Accepted performs the real transfer through PoliticsDom.GiveVassal. IsCompatibleExt keeps this
 * gift out of a deal alongside overlapping system or vassal gifts, surrender, vassalage and
 * allegiance changes, and most terms while the two factions are at war.
 */
using System.Collections.Generic;
using log4net;
using Telmetra.StarDynasties.Engine.Claims;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.ProximitySys;
using Telmetra.StarDynasties.Engine.Simulation.Combat;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Morality;
using Telmetra.StarDynasties.Engine.Simulation.Negotiation;
using Telmetra.StarDynasties.Engine.Simulation.Negotiation.Utility;
using Telmetra.StarDynasties.Engine.SocialRank;
using Telmetra.StarDynasties.Engine.Simulation.SocialStatus;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Wars.Components;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Wars.Negotiation;
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.RevisedTutorial;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Scripts;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Actions ;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Simulation.Claims.Components;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Negotiation.Negotiables
{
	internal class GiveVassalNegotiable : Negotiable
	{
		private static readonly ILog Log = LogManager.GetLogger ( typeof ( GiveVassalNegotiable ) ) ;

		private PoliticsDom PoliticsDom ;
		private CoreDom CoreDom ;
		private CombatDom CombatDom ;
		private SocialStatusDom SocialStatusDom ;
		private SocialRankDom SocialRankDom ;

		/// <summary>
		/// Faction is set before InitializeNegotiable. The visibilities are set after it, so they
		/// end at Medium whatever that call assigns.
		/// </summary>
		public static GiveVassalNegotiable Get ( Game game , Character actor , Character targetCharacter , NegotiableType negType , Faction faction )
		{
			GiveVassalNegotiable negotiable = DisposablePooledObject.Get ( ( ) => new GiveVassalNegotiable ( ) ) ;
			negotiable.Faction = faction ;

			negotiable.InitializeNegotiable ( game , "Politics.GiveVassalNegotiable" , actor , targetCharacter , negType ) ;
			negotiable.ActorVisibility = MinimumImportance.Medium ;
			negotiable.TargetVisibility = MinimumImportance.Medium ;

			return negotiable ;
		}

		/// <summary>
		/// The vassal faction being given. It is saved with the negotiable and can only be set
		/// through Get or cleared by OnRelease.
		/// </summary>
		[PersistableProperty]
		public Faction Faction { get ; private set ; }

		public override string HelpTopic
		{
			get
			{
				return "vassalage" ;
			}
		}

		public override bool IsFavourIfOutrightAccept
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// Strength of the favour recorded when the gift is accepted outright, one higher than the
		/// 2 used for giving a single star system.
		/// </summary>
		public override int FavourStrength
		{
			get
			{
				return 3;
			}
		}

		protected GiveVassalNegotiable ( )
		{
			PlayerActionCost = GiveVassalAction.FixedCost ;
		}

		/// <summary>
		/// Thanks to the &amp;&amp; short-circuit, the cast only runs after base.Equals reports a
		/// match, and Faction must then be the same reference.
		/// </summary>
		public override bool Equals ( object obj )
		{
			return base.Equals ( obj ) && ( ( GiveVassalNegotiable ) obj ).Faction == Faction ;
		}

		/// <summary>
		/// Folds Faction into the base hash as hash * 23 + factionHash, and unchecked lets the
		/// product wrap instead of throwing. A null Faction leaves the base hash, which agrees with
		/// Equals treating two null factions as equal.
		/// </summary>
		public override int GetHashCode ( )
		{
			int hash = base.GetHashCode ( ) ;
			if ( Faction != null )
			{
				hash = unchecked ( hash * 23 + Faction.GetHashCode ( ) ) ;
			}

			return hash;
		}

		public override void Initialize ( Game game )
		{
			base.Initialize ( game ) ;

			PoliticsDom = Game.Domains.Get <PoliticsDom> ( ) ;
			CoreDom = Game.Domains.Get <CoreDom> ( ) ;
			CombatDom = Game.Domains.Get <CombatDom> ( ) ;
			SocialStatusDom = Game.Domains.Get <SocialStatusDom> ( ) ;
			SocialRankDom = Game.Domains.Get <SocialRankDom> ( ) ;
		}

		protected override void OnRelease ( )
		{
			base.OnRelease ( ) ;

			Faction = null ;

			PoliticsDom = null ;
			CoreDom = null ;
			CombatDom = null ;
			SocialStatusDom = null ;
			SocialRankDom = null ;
		}

		/// <summary>
		/// Returns false when a system gift in the same deal is near Faction, or another vassal
		/// gift concerns the same or a nearby faction. It also returns false for surrender,
		/// vassalage or allegiance changes, and for anything not ending a war while the actor's
		/// faction is explicitly at war with the target's faction.
		/// </summary>
		public override bool IsCompatibleExt ( Negotiable other )
		{
			RevisedGiveSystemNegotiable system = other as RevisedGiveSystemNegotiable ;
			if ( system != null && system.StarSystem.Get <StarProximity> ( ).IsNearbyTo ( Faction ) )
			{
				return false ;
			}

			GiveVassalNegotiable vassal = other as GiveVassalNegotiable ;
			if ( vassal != null )
			{
				if ( vassal.Faction == Faction || vassal.Faction.Get <FactionProximity> ( ).IsNearbyTo ( Faction ) )
				{
					return false ;
				}
			}

			if ( other is SurrenderFactionNegotiable || other is VassalageNegotiable || other is ChangeFactionAllegianceNegotiable )
			{
				return false ;
			}

			if ( ! ( other is IEndsWarNegotiable ) && Actor.GetFaction ( ).Get <FactionWars> ( ).IsExplicitlyAtWarWith ( TargetCharacter.GetFaction ( ) ) )
			{
				return false ;
			}

			return true ;
		}

		/// <summary>
		/// Groups the action under external politics, named after the other party's faction: the
		/// target's when the player acts, the actor's otherwise.
		/// </summary>
		public override string[] GetActionHierarchy ( )
		{
			if ( Actor == Game.PlayerCharacter )
			{
				return new string [ ] { "Politics - External" , TargetCharacter.GetFaction ( ).GetName ( true ) } ;
			}
			return new string [ ] { "Politics - External" , Actor.GetFaction ( ).GetName ( true ) } ;
		}

		public override void ExtendAccepted ( EventUpdate update )
		{
			base.ExtendAccepted ( update ) ;

			// The vassal faction's current leader becomes a related character in the acceptance
			// update.
			update.AddRelatedCharacter ( Faction.GetCurrentLeader ( ) , MinimumImportance.Medium , null ) ;
		}

		public override void Accepted ( GiveContext context )
		{
			// The message is built only when debug logging is on, to avoid string concatenation on
			// every acceptance.
			if ( Log.IsDebugEnabled )
			{
				Log.Debug ( "Accepted(Faction = " + Faction + ", TargetCharacter.GetFaction() = " + TargetCharacter.GetFaction ( ) + ", Actor = " + Actor + ", context = " + context + ")" ) ;
			}

			PoliticsDom.GiveVassal.Do ( Faction , TargetCharacter.GetFaction ( ) , Actor , context ) ;
		}

		public override void AppendAcceptFactors ( IList <IUtilityFactor> factorList , Character character )
		{
			Faction actorFaction = Actor.GetFaction ( ) ;
			Faction targetFaction = TargetCharacter.GetFaction ( ) ;

			// Only when the actor's league holds exactly two factions is the actor's faction moved
			// to no league in the masked state. With one or with three or more, its league stays
			// as is.
			if ( actorFaction.League.FactionList.Count == 2 )
			{
				CoreDom.MaskedEdgeChanges.ChangeLeagueOfFaction ( actorFaction , null ) ;
			}

			League targetLeague = targetFaction.League ;
			// The gift needs a league led by the target. If the target faction has none, or is not
			// a master faction, a masked league is created for it, and the vassal is then moved
			// into that league.
			if ( targetLeague == null || ! targetFaction.IsMasterFaction ( ) )
			{
				targetLeague = CoreDom.MaskedNodeChanges.CreateLeague ( targetFaction ) ;
			}
			CoreDom.MaskedEdgeChanges.ChangeLeagueOfFaction ( Faction , targetLeague ) ;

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

			CombatDom.SafetyOfHomeSystemUtilityFactor.AddTo ( factorList , 1 ) ;
			PoliticsDom.TerritoryChangeUtility.AddTo ( factorList , Faction.SystemList , TargetCharacter ) ;
			PoliticsDom.DomainTerritoryUtility.AddTo ( factorList , Faction.SystemList , true , 1 ) ;
			PoliticsDom.ExpansionOpportunityUtility.AddTo ( factorList , 1 ) ;
			PoliticsDom.VassalLimitUtilityFactor.AddTo ( factorList , 1 ) ;

			// The actor weighs a faction-lost status event and the target a faction-gained one.
			// Any third character evaluating gets neither.
			if ( character == Actor )
			{
				SocialStatusDom.SocialStatusUtilityFactor.AddTo ( factorList , "Politics.FactionLostStatusEvent" , 1 ) ;
			}
			else if ( character == TargetCharacter )
			{
				SocialStatusDom.SocialStatusUtilityFactor.AddTo ( factorList , "Politics.FactionGainedStatusEvent" , 1 ) ;
			}

			SocialRankDom.RankUtilityFactor.AddTo ( factorList , 1 ) ;
		}

		public override IList <MoralAct> AppendAcceptFavourMoralActs ( IList <MoralAct> moralActList )
		{
			// Appends the favour acts for actor and target to the caller's list and returns that
			// same list.
			foreach ( MoralAct act in (IEnumerable <MoralAct>) PoliticsDom.GiveVassal.GiveVassalFavour.GetMoralActs ( Actor , TargetCharacter , null ) )
			{
				moralActList.Add ( act ) ;
			}

			return moralActList ;
		}

		protected override void PopulateTextGenerationDictionary ( Dictionary <string , object> textDictionary )
		{
			base.PopulateTextGenerationDictionary ( textDictionary ) ;
			// Exposes the vassal faction to text generation under the key "Faction".
			textDictionary [ "Faction" ] = Faction ;
		}
	}
	
}
