/*
 * Runs a pooled assignment in which a house's assignee tries, turn by turn, to kill a target
 * character. Get draws an instance from a pool and initializes it. Initialize caches three
 * domains, and OnRelease clears them. Each pre-tick first checks that the assignee is still
 * willing: if not, it posts a hidden refusal update and stops; if so, it rolls for getting caught
 * and then for a kill, both derived from effectiveness. AssassinateUtility scores how much the
 * house head gains from the target's death using politics, approval and heirs. A ProtectAssignment
 * on the target changes the effectiveness modifier.
 */
using System;
using System.Linq;
using Telmetra.StarDynasties.Engine;
using Telmetra.StarDynasties.Engine.MurderSys;
using Telmetra.StarDynasties.Engine.SecuritySys;
using Telmetra.StarDynasties.Engine.Utility;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Simulation;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.TaskAssignment;
using Telmetra.StarDynasties.Engine.Simulation.Kinship;
using Telmetra.StarDynasties.Engine.Simulation.Inheritance;
using Telmetra.StarDynasties.Engine.Simulation.Inheritance.Components;
using Telmetra.StarDynasties.Engine.Simulation.Relationships;
using Telmetra.StarDynasties.Engine.Simulation.SecuritySys.Assignments;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Politics.AI;
using Telmetra.StarDynasties.Engine.OpinionSys;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Simulation.Politics;
using Telmetra.StarDynasties.Engine.Simulation.Politics.AI;
using Telmetra.StarDynasties.Engine.ProximitySys;

namespace Telmetra.StarDynasties.Engine.Simulation.MurderSys
{
	internal class AssassinateAssignment : AssignmentOnCharacter
	{
		/// <summary>
		/// Set in Initialize and nulled in OnRelease. IsWillingToBeAssignee dereferences them, so
		/// it can run only between those two calls.
		/// </summary>
		RelationshipsDom RelationshipsDom;
		KinshipDom KinshipDom;
		VisibilityDom VisibilityDom;
		
		/// <summary>
		/// The constructor is private, so this is the only way to create an instance. It takes a
		/// pooled object and initializes it with the target.
		/// </summary>
		public static AssassinateAssignment Get( Game game, AssassinateAssignmentFactory factory, House house, Character targetCharacter )
		{
			AssassinateAssignment assignment = DisposablePooledObject.Get( () => new AssassinateAssignment(), 128 );
			assignment.InitializeAssignmentOnCharacter( game, "Murder.AssassinateAssignment", factory, house, targetCharacter );
			return assignment;
		}
		
		private AssassinateAssignment()
		{}
		
		public override void Initialize( Game game )
		{
			base.Initialize( game );
			
			RelationshipsDom = game.Domains.Get<RelationshipsDom>();
			KinshipDom = game.Domains.Get<KinshipDom>();
			VisibilityDom = game.Domains.Get<VisibilityDom>();
		}
		
		/// <summary>
		/// Drops the cached domains so a pooled instance keeps no references while it waits for
		/// reuse.
		/// </summary>
		protected override void OnRelease()
		{
			base.OnRelease();
			RelationshipsDom = null;
			KinshipDom = null;
			VisibilityDom = null;
		}
		
		public override string[] GetPlayerActionHierarchy()
		{
			return new[] { "Intrigue", "Assassination" };
		}
		
		public override string GetPlayerActionCategory( Entity context )
		{
			if( context is Character )
				return "Political";
			else
				return base.GetPlayerActionCategory( context );
		}
		
		/// <summary>
		/// The base check runs first and its result wins. Unwillingness then returns InvalidShow,
		/// and the reason text is appended only when the caller supplies a buffer.
		/// </summary>
		public override VisibleValidity CanBeAssignee( Character character, LazyText invalidReason )
		{
			VisibleValidity baseResult = base.CanBeAssignee( character, invalidReason );
			if( baseResult != VisibleValidity.Valid )
				return baseResult;
			
			if( !IsWillingToBeAssignee( character ) )
			{
				if( invalidReason != null )
					invalidReason.Append( character, " will refuse to assassinate ", TargetCharacter );
				return VisibleValidity.InvalidShow;
			}
			
			return VisibleValidity.Valid;
		}
		
		class AssassinateUtility : AssignmentUtility<AssassinateAssignment>
		{
			public AssassinateUtility( AssassinateAssignment assignment ) : base( assignment )
			{}
			
			/// <summary>
			/// Starts from 0 and branches on whether the target rules, whether the house leads, and
			/// whether the target leads. In the leader case, a faction heuristic of -0.5 maps onto
			/// 0.5 and head approval of 0 maps onto 0.5, giving 0.25. An adult heir the head fully
			/// approves of (1 → 1) leaves that unchanged. A hated heir (-1 → 0) zeroes it, because
			/// killing the ruler would then hand power to someone worse.
			/// </summary>
			protected override float GetUtilityAtMaxEffectiveness()
			{
				float utility = 0f;
				Character currentHead = Assignment.House.GetCurrentHead();
				RelationshipsDom relationshipsDom = Assignment.Game.Domains.Get<RelationshipsDom>();
				CoreDom coreDom = Assignment.Game.Domains.Get<CoreDom>();
				OpinionDom opinionDom = Assignment.Game.Domains.Get<OpinionDom>();
		
				if( Assignment.TargetCharacter.IsRuler() )
				{
					if( Assignment.House.IsLeading() )
					{
						if( Assignment.TargetCharacter.IsLeader() )
						{
							utility = Assignment.House.GetFaction().Get<FactionPoliticsMap>().GetHeuristic( Assignment.TargetCharacter.GetFaction() )
								.LinearMapClamp( -1f, 0f, 1f, 0f );
							utility *= relationshipsDom.GetAdjApprovalTowards( currentHead, Assignment.TargetCharacter )
								.LinearMapClamp( -1f, 1f, 1f, 0f );
							
							RulingHouseInheritance inheritance = Assignment.TargetCharacter.House.Get<RulingHouseInheritance>();
							if( inheritance.Heir != null && inheritance.Heir.IsAdult() )
							{
								utility *= relationshipsDom.GetAdjApprovalTowards( currentHead, inheritance.Heir )
									.LinearMapClamp( -1f, 1f, 0f, 1f );
							}
						}
						else if( coreDom.Traversal.IsMaster( currentHead, Assignment.TargetCharacter ) )
						{
							utility *= relationshipsDom.GetAdjApprovalTowards( currentHead, Assignment.TargetCharacter )
								.LinearMapClamp( -1f, 0f, 1f, 0f );
							
							RulingHouseInheritance inheritance = Assignment.TargetCharacter.House.Get<RulingHouseInheritance>();
							if( inheritance.Heir != null && inheritance.Heir.IsAdult() )
							{
								utility *= relationshipsDom.GetAdjApprovalTowards( currentHead, inheritance.Heir )
									.LinearMapClamp( -1f, 1f, 0f, 1f );
							}
							
						}
					}
					else if( coreDom.Traversal.IsMaster( Assignment.TargetCharacter, currentHead ) || Assignment.House.HomeSystem.Get<StarProximity>().IsNearbyTo( Assignment.TargetCharacter.Location ) )
					{
						utility *= relationshipsDom.GetAdjApprovalTowards( currentHead, Assignment.TargetCharacter )
							.LinearMapClamp( -1f, 0f, 1f, 0f );
						
						RulingHouseInheritance inheritance = Assignment.TargetCharacter.House.Get<RulingHouseInheritance>();
						if( inheritance.Heir != null && inheritance.Heir.IsAdult() )
						{
							utility *= relationshipsDom.GetAdjApprovalTowards( currentHead, inheritance.Heir )
								.LinearMapClamp( -1f, 1f, 0f, 1f );
						}
					}
				}
				else if( Assignment.House.IsLeading() )
				{
					// A non-ruler counts only as an heir of a leading ruling house. The faction
					// heuristic is then mapped onto 0.5 to 0, at most half the ruler case.
					CharacterInheritance inheritance = Assignment.TargetCharacter.Get<CharacterInheritance>();
					if( inheritance != null && inheritance.HighestRankingRulingHouseWhereHeir != null && inheritance.HighestRankingRulingHouseWhereHeir.IsLeading() )
					{
						Faction faction = inheritance.HighestRankingRulingHouseWhereHeir.GetFaction();
						
						utility = Assignment.House.GetFaction().Get<FactionPoliticsMap>().GetHeuristic( faction )
							.LinearMapClamp( -1f, 0f, 0.5f, 0f );
						utility *= relationshipsDom.GetAdjApprovalTowards( currentHead, Assignment.TargetCharacter )
							.LinearMapClamp( -1f, 1f, 1f, 0f );
					}
					else
					{
						utility *= relationshipsDom.GetAdjApprovalTowards( currentHead, Assignment.TargetCharacter )
							.LinearMapClamp( -1f, 1f, 0.25f, 0f );
					}
				}
				
				// Every branch is finally scaled by a clamped, piecewise mapping of the head's
				// general opinion.
				utility *= opinionDom.GetGeneralOpinion( currentHead ).LinearMapClamp( -0.25f, 0f, 0.25f, 0f, 0.25f, 1f );
				
				return utility;
			}
		}
		
		protected override IAssignmentUtility GetUtility()
		{
			return new AssassinateUtility( this );
		}
		
		public override void AppendEffectDescription( LazyText text, TextContext context, float atEffectiveness )
		{
			text.AppendColorCoded( CalculateKillProbability( atEffectiveness ), 0, "%" ).Append( " Chance of Killing ", TargetCharacter, " (per turn). " );
			text.Append( "On success, our involvement will become a secret of (", SecurityDom.SecretHardName, ") difficulty." );
			text.Append( Environment.NewLine ).AppendNegative( CalculateCaughtProbability( atEffectiveness ), 0, "%" ).Append( " Chance of Getting Caught per turn" );
		}

		/// <summary>
		/// Shows a range across effectiveness 0 to 100. Kill chance runs from 0% to 100%. Caught
		/// chance is listed low first: 4.95% at 100, then 9.95% at 0.
		/// </summary>
		public override void AppendEffectDescription( LazyText text, TextContext context )
		{
			text.AppendColorCoded( CalculateKillProbability( 0f ), 0, "%" ).Append( " to " ).AppendColorCoded( CalculateKillProbability( 100f ), 0, "%" ).Append( " Chance of Killing ", TargetCharacter, " (per turn). " );
			text.Append( "On success, our involvement will become a secret of (", SecurityDom.SecretHardName, ") difficulty." );
			text.Append( Environment.NewLine ).AppendNegative( CalculateCaughtProbability( 100f ), 0, "%" ).Append( " to " ).AppendNegative( CalculateCaughtProbability( 0f ), 0, "%" ).Append( " Chance of Getting Caught per turn" );
		}
		
		/// <summary>
		/// Only the first ProtectAssignment in the target's house that guards this exact target is
		/// counted, because of the break. Its bonus is added to the modifier. The working text is
		/// optional and is written only when supplied.
		/// </summary>
		protected override void CalculateEffectivenessSpecific( Character character, LazyText working, string tabulation, out float multiplier, out float modifier )
		{
			base.CalculateEffectivenessSpecific( character, working, tabulation, out multiplier, out modifier );
			
			if( TargetCharacter.House != null )
			{
				HouseAssignment houseAssignment = TargetCharacter.House.Get<HouseAssignment>();
				if( houseAssignment != null )
				{
					for( int i = 0; i < houseAssignment.ActiveAssignmentList.Count; i++ )
					{
						ProtectAssignment assignment = houseAssignment.ActiveAssignmentList[i] as ProtectAssignment;
						if( assignment != null && assignment.TargetCharacter == TargetCharacter )
						{
							// Effectiveness is computed with a null buffer, so the protector's own
							// breakdown is not written into this text.
							float modValue = assignment.CalculateBonus( assignment.CalculateEffectiveness( null ) );
							if( working != null )
								working.Append( Environment.NewLine + tabulation ).AppendColorCodedSigned( modValue ).Append( " ", TargetCharacter, " Has Personal Protection (", assignment.Assignee, ")" );
							modifier += modValue;
							break;
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Returns true only when the assignee is willing and neither roll fires, which keeps the
		/// assignment running. Being caught, succeeding, refusing or a base stop all return false.
		/// </summary>
		protected override bool PreTickSpecific()
		{
			bool continueWAS = base.PreTickSpecific();
			
			if( continueWAS )
			{
				Character headOfHouse = House.GetCurrentHead();
				if( IsWillingToBeAssignee( Assignee ) )
				{
					Character targetCharacterHouseHead = TargetCharacter.GetCurrentHead();
					
					float effectivenessHere = CalculateEffectiveness();
		
					// we need the luck of the draw
					if( Game.Random.NextDouble() < CalculateCaughtProbability( effectivenessHere ) / 100f )
					{
						this.Game.Domains.Get<MurderDom>().AssassinationLogic.GotCaught( Assignee, TargetCharacter );
					}
					else if( this.Game.Random.NextDouble() < CalculateKillProbability( effectivenessHere ) / 100f )
					{
						this.Game.Domains.Get<MurderDom>().AssassinationLogic.SucceededPreEvents( this );
					}
					else
					{
						return true;
					}
				}
				else
				{
					// Willingness is rechecked every turn. A changed mind produces a hidden update
					// naming the assignee, the head and the target, and then Stop(true).
					EventUpdate updateEvent = Game.Events.OpenUpdate( "Murder.RefuseToAssassinateUpdate",
						ContextWhileOpen.Normal, StoryAbstraction.TightDependent );
	
					updateEvent.SetLocation( Assignee.Location );
					updateEvent.AddRelatedCharacter( Assignee, "Assignee" );
					updateEvent.AddRelatedCharacter( headOfHouse, "Head" );
					updateEvent.AddInfoCharacter( TargetCharacter, "TargetCharacter" );
					updateEvent.IsHidden = true;
					
					Game.Events.CloseUpdate( updateEvent );
					
					Stop( true );
				}
			}
			
			return false;
		}
		
		/// <summary>
		/// Percent chance that falls as effectiveness rises: 5 at 99, 9.95 at 0, and 4.95 at 100.
		/// </summary>
		float CalculateCaughtProbability( float atEffectiveness )
		{
			return 5f + ( 99f - atEffectiveness ) / 20f;
		}
		
		/// <summary>
		/// Kill chance in percent equals effectiveness. Callers divide by 100 before comparing with
		/// NextDouble.
		/// </summary>
		float CalculateKillProbability( float atEffectiveness )
		{
			return atEffectiveness;
		}
		
		/// <summary>
		/// Awareness is ensured first so approval toward the target can be read. The assignee
		/// agrees only while approval plus kinship factor stays below 0.15. Approval -0.2 with
		/// kinship 0.3 gives 0.1, which agrees. Approval 0 with kinship 0.2 refuses.
		/// </summary>
		bool IsWillingToBeAssignee( Character character ) // we might not need this if our decision making is good
		{
			VisibilityDom.EnsureAwarenessOf( character, TargetCharacter );
			
			return RelationshipsDom.GetAdjApprovalTowards( character, TargetCharacter ) + KinshipDom.CalculateKinshipFactor( character, TargetCharacter, false ) < 0.15f;
		}
	}
}
