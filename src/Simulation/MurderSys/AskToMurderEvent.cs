/*
 * Runs a two-step chain in which an instigator chooses someone to kill a victim and that person
 * then accepts or refuses. The constructor builds the weight nodes once, and every call reuses
 * them. Do opens a scene and offers the instigator a back-out choice plus one choice per known
 * character able to murder the victim. Picking a candidate runs AskToMurder, which gives the
 * candidate a hidden accept-or-refuse decision weighted by SuggestDecisionWeightList. Accepting
 * creates and triggers a murder conspiracy. Refusing records a hidden update and gives the
 * instigator an emotion that blames the refuser.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine;
using Telmetra.StarDynasties.Engine.MurderSys;
using Telmetra.StarDynasties.Engine.SecuritySys;
using Telmetra.StarDynasties.Engine.OpinionSys;
using Telmetra.StarDynasties.Engine.Utility;
using Telmetra.StarDynasties.Engine.Simulation;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.TaskAssignment;
using Telmetra.StarDynasties.Engine.Simulation.Politics;
using Telmetra.StarDynasties.Engine.Simulation.Morality;
using Telmetra.StarDynasties.Engine.Simulation.Kinship;
using Telmetra.StarDynasties.Engine.Simulation.Kinship.AI;
using Telmetra.StarDynasties.Engine.Simulation.Inheritance.Components;
using Telmetra.StarDynasties.Engine.Simulation.Traits;
using Telmetra.StarDynasties.Engine.Simulation.Relationships;
using Telmetra.StarDynasties.Engine.Simulation.Relationships.AI;
using Telmetra.StarDynasties.Engine.Simulation.Traits.Core;
using Telmetra.StarDynasties.Engine.Simulation.Traits.AI;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.MurderSys
{
	internal class AskToMurderEvent
	{
		Game Game;

		/// <summary>
		/// Flat weight for the change-mind choice, so backing out always competes at weight 1
		/// against the assassin choices.
		/// </summary>
		ICalculationNode BackChoiceWeight;
		ICalculationNode ChooseAssassinWeight;
		List<ICalculationNode> SuggestDecisionWeightList;

		public AskToMurderEvent(Game game)
		{
			Game = game;
			
			BackChoiceWeight = new ConstantValue( 1.0f );

			// Product of four clamped maps, scored for each candidate. The candidate's approval of
			// the victim runs from -1 to 0.5 and maps onto 2 to 0, so full hatred doubles the
			// weight, -0.25 gives 1, and 0.5 or more gives 0, which zeroes the whole product. The
			// candidate's approval of the instigator is mapped the same way. A motive factor lifts
			// the weight from 0.5 to 1. Kinship of 0.85 or more halves it.
			ChooseAssassinWeight = new Multiply(
					new LinearMapClamp( new ApprovalTo( game, "KillerCandidate", "TargetCharacter" ), -1f, 0.5f, 2f, 0f ),
					new LinearMapClamp( new ApprovalTo( game, "KillerCandidate", "Actor" ), -1f, 0.5f, 2f, 0f ),
					new LinearMapClamp(
						game.Domains.Get<MurderDom>().GetHasEliminationMotiveCheck( "KillerCandidate", "TargetCharacter" ), 0f, 1f, 0.5f, 1f ),
					new LinearMapClamp(
						new KinshipFactor( game, "KillerCandidate", "TargetCharacter", false ), 0f, 0.85f, 1f, 0.5f )
			);
			
			#region Suggest Decision
			// The first entry interleaves calculation nodes with text keys. Refused casts element
			// 0 back to DecisionFactorSum to fetch a key, so that entry must stay first and keep
			// that type, or the cast yields null. The 0.01 constant is the second entry.
			SuggestDecisionWeightList = new List<ICalculationNode>(){
				new DecisionFactorSum( Game, 
					new LinearMapClamp( new Heuristics.RandomBasedOnCharID( "Actor" ), 0f, 1f, -0.1f, 0.1f ), "!Murder.Suggest.InstigatorApprovalReason",
					new LinearMapClamp( new AdjApprovalTo( Game, "Actor", "Instigator" ), -1f, 1f, -1.4f, 0.6f ), "!Murder.Suggest.VictimApprovalReason",
					new LinearMapClamp( new AdjApprovalTo( Game, "Actor", "Victim" ), -1f, 1f, 0.6f, -1.4f ), "!Murder.Suggest.GettingCaughtReason",
					new Multiply(
						new LinearMapClamp( new ProbNotGettingCaughtMurdering( Game, "Actor", "Victim" ), 0f, 1f, -0.5f, 0f ),
						new TraitToMultiplier<Honorable>( Game, "Actor", 1.5f )
					), "!Murder.Suggest.CowardlyReason",
					new LinearMap( new HasTrait<Cowardly>( Game, "Actor" ), -1f, 1f, 0.2f, -0.2f ), "!Murder.Suggest.KindlyReason",
					new LinearMap( new HasTrait<Kind>( Game, "Actor" ), -1f, 1f, 0.2f, -0.2f ), "!Murder.Suggest.MotiveReason",
					new LinearMapClamp( game.Domains.Get<MurderDom>().GetHasEliminationMotiveCheck( "Actor", "Victim" ), 0f, 1f, -0.5f, 0f )
				),
				new ConstantValue( 0.01f )
			};
			#endregion
		}
		
		public Cost Cost {
			get {
				return Cost.AP_Small;
			}
		}
		
		public void Do( Character instigator, Character victim )
		{
			// Each assassin choice below carries the same AP_Small cost in its own config.
			Cost.Refund(instigator);

			EventUpdate decisionScene = Game.Events.OpenUpdate( 
				"MurderSys.ChooseAssassinUpdate",
				ContextWhileOpen.Normal, StoryAbstraction.TightDependent );
			decisionScene.SetLocation( instigator.Location );
			decisionScene.AddRelatedCharacter( instigator, "Instigator" );
			decisionScene.SetParameter( "Character", victim );
			
			// Binds "TargetCharacter" to the victim so ChooseAssassinWeight can resolve it. Each
			// assassin choice adds "KillerCandidate" through ExtendContext.
			Decision instigatorDecision = new Decision( instigator, weightContext: new RefList{ { "TargetCharacter", victim } } );
			
			// DoNotFilter keeps this choice present, so the decision is never empty even when no
			// candidate passes CanMurder.
			instigatorDecision.AddChoice( new DecisionChoice( Game, "Murder.AskToMurder.ChangeMindChoice", config: new DecisionChoice.Config {
				ParameterDictionary = new Dictionary<string, object>(){
					{ "Victim", victim }
				},
				WeightCalculation = BackChoiceWeight,
				DoNotFilter = true,
			}));
			
			foreach( Character potentialAssassin in instigator.KnownCharacterList
			                               		.Where( c => Game.Domains.Get<MurderDom>().CanMurder( c, victim ) ) )
			{
				// The lambda captures the foreach variable, which C# makes fresh on each pass, so
				// each choice asks its own candidate.
				instigatorDecision.AddChoice( new DecisionChoice( Game, "Murder.AskToMurder.ChooseAssassinChoice",
							() => AskToMurder( instigator, potentialAssassin, victim ),
							new DecisionChoice.Config{
								Cost = Cost.AP_Small,
				                ParameterDictionary = instigator.IsPlayerCharacter() ? GetPD( victim, potentialAssassin ) : new Dictionary<string, object>{
				                						{ "Victim", victim },
				               							{ "TargetCharacter", potentialAssassin }
				               							},
				                WeightCalculation = ChooseAssassinWeight,
				                ExtendContext = new RefList{
				                    { "KillerCandidate", potentialAssassin}
				                },
				                RelatedCharacterList = new List<Character>(){ potentialAssassin },
				                SuggestedInfoList = new List<SuggestedInfo>{
				                	new SuggestedInfo( victim, typeof( JusticePanel ) ),
				                	new SuggestedInfo( potentialAssassin )
				                }
							}));
			}
			
			Game.Events.CloseAsDecision( decisionScene, instigatorDecision );
		}

		/// <summary>
		/// Turns the attempt probabilities into floored integer percents. With prob 0.75,
		/// knownAsAttempt 0.5 and identified 0.5, the values are SuccessProb 75,
		/// AttemptDiscoveredProb 50 and IdentifiedProb 25, since 0.5 × 0.5 × 100 = 25.
		/// </summary>
		private Dictionary<string, object> GetPD( Character victim, Character potentialAssassin )
		{
			Dictionary<string, object> result = new Dictionary<string, object>{
				{ "Victim", victim },
				{ "TargetCharacter", potentialAssassin }
			};
			
			float prob, knownAsAttempt, identified;
			Game.Domains.Get<MurderDom>().GetMurderAttemptProbabilities( potentialAssassin, victim, out prob, out knownAsAttempt, out identified );
			
			result["SuccessProb"] = (int)(Math.Floor( prob * 100f ));
			result["AttemptDiscoveredProb"] = (int)(Math.Floor( (1f - knownAsAttempt) * 100f ));
			result["IdentifiedProb"] = (int)(Math.Floor( (1f - knownAsAttempt) * (1f - identified) * 100f ));
			
			return result;
		}
		
		void AskToMurder( Character instigator, Character askedCharacter, Character victim )
		{
			EventUpdate decisionScene = Game.Events.OpenUpdate( 
				"MurderSys.AskToMurderDecisionUpdate",
				ContextWhileOpen.Normal, StoryAbstraction.TightDependent );
			decisionScene.SetLocation( instigator.Location );
			decisionScene.AddRelatedCharacter( instigator, "Instigator" );
			decisionScene.AddRelatedCharacter( askedCharacter, MinimumImportance.PlayerOnly );
			decisionScene.SetParameter( "Character", victim );
			// The scene is hidden, and the asked character is added only at PlayerOnly importance.
			decisionScene.IsHidden = true;
			
			// Makes the asked character aware of both the instigator and the victim before the
			// decision weights read approval toward them.
			Game.Domains.Get<VisibilityDom>().EnsureAwarenessOf( askedCharacter, instigator );
			Game.Domains.Get<VisibilityDom>().EnsureAwarenessOf( askedCharacter, victim );
			
			// SuggestDecisionWeightList is shared across every request, and "Instigator" and
			// "Victim" here are the names its nodes look up.
			Decision askedDecision = new Decision( askedCharacter, SuggestDecisionWeightList, new RefList{ { "Instigator", instigator}, { "Victim", victim } } );
			
			// The accept choice always shows the odds, whether or not anyone involved is a player.
			askedDecision.AddChoice( new DecisionChoice( Game, "Murder.AskToMurder.AcceptChoice",
			                            () => Accepted( instigator, askedCharacter, victim ),
			                            new DecisionChoice.Config
			                            {
			                            	ParameterDictionary = GetPD( victim, askedCharacter )
			                            } ) );
			askedDecision.AddChoice( new DecisionChoice( Game, "Murder.AskToMurder.RefuseChoice",
			                            () => Refused( instigator, askedCharacter, victim ),
			                            new DecisionChoice.Config
			                            {
			                            	TitleKey = "General.RefuseRequest"
			                            } ) );
			
			Game.Events.CloseAsDecision( decisionScene, askedDecision );
		}
		
		void Accepted( Character instigator, Character askedCharacter, Character victim )
		{
			// The asked character becomes the attacker, the instigator is passed as the third
			// party, and the conspiracy is built around the instigator.
			MurderAttempt murderAttempt = new MurderAttempt( Game, askedCharacter, victim, instigator );
			MurderConspiracy murderConspiracy = new MurderConspiracy( Game, instigator, murderAttempt );
			murderConspiracy.Trigger();
		}
		
		void Refused( Character instigator, Character askedCharacter, Character victim )
		{
			EventUpdate decisionScene = Game.Events.OpenUpdate( 
				"MurderSys.AskToMurderRefusedUpdate",
				ContextWhileOpen.Normal, StoryAbstraction.TightDependent );
			decisionScene.SetLocation( askedCharacter.Location );
			decisionScene.AddRelatedCharacter( askedCharacter, "AskedCharacter" );
			decisionScene.AddRelatedCharacter( instigator, "Instigator" );
			decisionScene.SetParameter( "Character", victim );
			
			// A player instigator gets a reason text, taken from whichever factor of the shared
			// sum was lowest at its last evaluation.
			if( instigator.IsPlayerCharacter() )
				decisionScene.AddDescription( (SuggestDecisionWeightList[0] as DecisionFactorSum).GetKeyOfLastLowestFactor() );
			
			decisionScene.IsHidden = true;
			
			// The instigator gets an emotion of strength 1 that holds the asked character solely
			// responsible.
			Game.Domains.Get<EmotionDom>().AddEventEmotion( decisionScene, "MurderSys.AskToMurderRefusedEmotion", instigator, ResponsibleParty.Solely( askedCharacter ), 1f );
			
			Game.Events.CloseUpdate( decisionScene );
		}
	}
}
