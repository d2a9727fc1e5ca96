/*
 * Builds a threat in which the actor, a leader who is master of the target, threatens to depose
 * the target as leader of their faction or as ruler of their home system. The factory offers the
 * threat only when both characters are current, the actor is a leader and the matching depose
 * check returns Valid. The same leader-or-ruler test picks the branch in the factory, in DoThreat
 * and in UpdateThreatActs. ThreatActs is built lazily and shared by the utility factors, the
 * moral-act list and MakeThreat. MakeThreat stores ThreatOutcomes for DoThreat, so DoThreat passes
 * null outcomes if it runs before MakeThreat.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Simulation.Combat;
using Telmetra.StarDynasties.Engine.Simulation.Morality;
using Telmetra.StarDynasties.Engine.Simulation.Negotiation;
using Telmetra.StarDynasties.Engine.Simulation.Negotiation.Utility;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.RevisedTutorial;
using Telmetra.StarDynasties.Engine.Simulation;
using Telmetra.StarDynasties.Engine.SocialRank;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Actions;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Negotiation.Negotiables
{
	internal class DeposeRulerOrLeaderNegotiable : Negotiable
	{
		private PoliticsDom PoliticsDom;
		private SocialRankDom SocialRankDom;
		private CombatDom CombatDom;
		/// <summary>
		/// Cached threat acts. Null means they have not been built yet, and OnRelease resets them
		/// to null so a reused instance builds them again for its new target.
		/// </summary>
		private IEnumerable<MoralAct> ThreatActs;
		/// <summary>
		/// Outcomes returned when MakeThreat triggers the threat acts. DoThreat hands them on to
		/// the depose action.
		/// </summary>
		private IEnumerable<MoralActOutcome> ThreatOutcomes;

		public static DeposeRulerOrLeaderNegotiable Get ( Game game , Character actor , Character targetCharacter )
		{
			// The constructor is protected, so outside subclasses an instance can only be made
			// through this lambda.
			DeposeRulerOrLeaderNegotiable negotiable = DisposablePooledObject.Get ( ( ) => new DeposeRulerOrLeaderNegotiable ( ) ) ;

			negotiable.InitializeNegotiable ( game , "Politics.DeposeRulerOrLeaderNegotiable" , actor , targetCharacter , NegotiableType.Threat ) ;

			return negotiable ;
		}

		protected DeposeRulerOrLeaderNegotiable ( )
		{
		}

		public override void Initialize ( Game game )
		{
			base.Initialize ( game ) ;

			PoliticsDom = Game.Domains.Get <PoliticsDom> ( ) ;
			SocialRankDom = Game.Domains.Get <SocialRankDom> ( ) ;
			CombatDom = Game.Domains.Get <CombatDom> ( ) ;
		}

		/// <summary>
		/// Clears cached domains and both threat caches, so nothing from the previous target
		/// carries over when the instance is reused.
		/// </summary>
		protected override void OnRelease ( )
		{
			base.OnRelease ( ) ;

			PoliticsDom = null ;
			SocialRankDom = null ;
			CombatDom = null ;

			ThreatActs = null ;
			ThreatOutcomes = null ;
		}

		/// <summary>
		/// Adds the cached acts to the caller's list and returns that same list, not a copy.
		/// </summary>
		public override IList <MoralAct> AppendMakeThreatMoralActs ( Character character , IList <MoralAct> moralActList )
		{
			UpdateThreatActs ( ) ;

			foreach ( MoralAct act in ThreatActs )
			{
				moralActList.Add ( act ) ;
			}

			return moralActList ;
		}

		public override void MakeThreat ( EventUpdate demandDecisionUpdate )
		{
			base.MakeThreat ( demandDecisionUpdate ) ;

			UpdateThreatActs ( ) ;

			// The moral acts are triggered once here, and their outcomes are kept so the later
			// depose carries them.
			ThreatOutcomes = MoralityDom.TriggerMoralActs ( demandDecisionUpdate , ThreatActs , false ) ;
		}

		/// <summary>
		/// A faction leader is deposed from their faction. Any other target is deposed as ruler of
		/// their home system.
		/// </summary>
		public override void DoThreat ( )
		{
			if ( TargetCharacter.IsLeader ( ) )
			{
				PoliticsDom.DeposeLeader.Do ( TargetCharacter.GetFaction ( ) , false , ThreatOutcomes ) ;
			}
			else
			{
				PoliticsDom.DeposeRuler.Do ( TargetCharacter.GetHomeSystem ( ) , false , ThreatOutcomes ) ;
			}
		}

		/// <summary>
		/// Only the actor weighs the moral cost of making the threat. Other characters get no
		/// factor from this method.
		/// </summary>
		protected override void AppendMakeThreatFactors ( IList <IUtilityFactor> factorList , Character character )
		{
			if ( character == Actor )
			{
				UpdateThreatActs ( ) ;
				MoralityDom.MoralActUtilityFactor.AddTo ( factorList , ThreatActs ) ;
			}
		}

		/// <summary>
		/// The mask runs before any factor is added, whichever character is evaluating. Rank and
		/// master-relationship factors count only for the actor, while home-system safety,
		/// territory and expansion count for everyone, each with weight 1.
		/// </summary>
		protected override void AppendDoThreatFactors ( IList <IUtilityFactor> factorList , Character character )
		{
			PoliticsDom.MaskRulerOrLeaderRebellion.Mask ( TargetCharacter , Actor , null , null ) ;

			if ( character == Actor )
			{
				SocialRankDom.RankUtilityFactor.AddTo ( factorList , 1 ) ;
				PoliticsDom.MasterRelationshipUtilityFactor.AddTo ( factorList , 1 ) ;
			}
			CombatDom.SafetyOfHomeSystemUtilityFactor.AddTo ( factorList , 1 ) ;
			PoliticsDom.DomainTerritoryUtility.AddTo ( factorList , true , 1 ) ;
			PoliticsDom.ExpansionOpportunityUtility.AddTo ( factorList , 1 ) ;
		}

		private void UpdateThreatActs ( )
		{
			if ( ThreatActs == null )
			{
				// When the target is acting, the moral acts name the legal head of the target's
				// house as the doer instead of the target.
				Character doer = TargetCharacter.IsActing ( ) ? TargetCharacter.House.LegalHead : TargetCharacter ;
				// The choice between the leader and ruler crimes is made on the target's role, as
				// in DoThreat.
				if ( TargetCharacter.IsLeader ( ) )
				{
					ThreatActs = PoliticsDom.DeposeLeader.DeposedLeaderCrime.GetMoralActs ( Actor , doer , null , false , true ) ;
				}
				else
				{
					ThreatActs = PoliticsDom.DeposeRuler.DeposedRulerCrime.GetMoralActs ( Actor , doer , null , false , false , true ) ;
				}
			}
		}
	}

	/// <summary>
	/// Produces threats only, with no asks or responses, and is gated behind the depose, rebellion
	/// and independence tutorial lock.
	/// </summary>
	internal class DeposeRulerOrLeaderNegotiableFactory : NegotiableFactory
	{
		private readonly PoliticsDom PoliticsDom ;
		private readonly CoreDom CoreDom ;

		public DeposeRulerOrLeaderNegotiableFactory ( Game game )
			: base ( game )
		{
			GeneratesAsks = false ;
			GeneratesResponses = false ;
			GeneratesThreats = true ;

			PoliticsDom = Game.Domains.Get <PoliticsDom> ( ) ;
			CoreDom = Game.Domains.Get <CoreDom> ( ) ;

			TutorialLock = TutorialLock.DeposeRebellionAndIndependence ;
		}

		public override void AppendNegotiables ( Character actor , Character targetCharacter , NegotiableType negType , IList <Negotiable> negotiableList )
		{
			// Each negotiable needs a current actor who is a leader, a current target, and the
			// actor as the target's master. If any of these fails, nothing is added.
			if ( ! actor.IsCurrent ( ) || ! actor.IsLeader ( ) || ! targetCharacter.IsCurrent ( ) || ! CoreDom.Traversal.IsMaster ( actor , targetCharacter ) )
			{
				return ;
			}

			// Uses the same leader-or-ruler split as DoThreat, so the validity check matches the
			// action that will later run.
			if ( targetCharacter.IsLeader ( ) )
			{
				if ( PoliticsDom.DeposeLeader.CanDeposeLeader ( actor , targetCharacter.GetFaction ( ) , null ) == VisibleValidity.Valid )
				{
					negotiableList.Add ( DeposeRulerOrLeaderNegotiable.Get ( Game , actor , targetCharacter ) ) ;
				}
			}
			else if ( PoliticsDom.DeposeRuler.CanDeposeRuler ( actor , targetCharacter.GetHomeSystem ( ) , null ) == VisibleValidity.Valid )
			{
				negotiableList.Add ( DeposeRulerOrLeaderNegotiable.Get ( Game , actor , targetCharacter ) ) ;
			}
		}
	}
}
