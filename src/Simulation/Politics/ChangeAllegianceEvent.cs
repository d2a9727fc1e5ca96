/*
 * Moves a star system's ruling house, together with its home system, from one faction to another.
 * It either offers the house to a destination faction's leader or has that leader's request put to
 * the house's head, and it also checks whether a request is allowed. CanRequestChangeAllegiance
 * decides whether a request may be made. ChangeAllegianceOffer and ChangeAllegianceRequest each
 * build a two-choice Decision whose accept callback runs ChangeAllegiance and whose refuse
 * callback runs the matching refused handler. ChangeAllegiance transfers the system and then
 * records the event, moral acts, emotions and status changes. The two weight lists are built once
 * in the constructor and shared by every decision this instance creates, and the request-refused
 * handler reads back state left on the request list's first node.
 */
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.OpinionSys;
using Telmetra.StarDynasties.Engine.Politics.Morality;
using Telmetra.StarDynasties.Engine.Simulation.Combat.AI;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Kinship.AI;
using Telmetra.StarDynasties.Engine.Simulation.Morality;
using Telmetra.StarDynasties.Engine.Simulation.Morality.AI;
using Telmetra.StarDynasties.Engine.Simulation.Relationships.AI;
using Telmetra.StarDynasties.Engine.Simulation.Traits.AI;
using Telmetra.StarDynasties.Engine.Simulation.Traits.Core;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics
{
	internal class ChangeAllegianceEvent
	{
		/// <summary>
		/// Crime objects used twice: to preview moral outcomes on the accept choices and to trigger
		/// the same acts when ChangeAllegiance runs.
		/// </summary>
		public readonly ChangedAllegianceCrime ChangedAllegianceCrime;
		public readonly Morality.ChangedAllegianceAcceptedCrime ChangedAllegianceAcceptedCrime;

		readonly Game Game;
		readonly VisibilityDom Visibility;
		readonly MoralityDom MoralityDom;
		readonly PoliticsDom PoliticsDom;
		readonly EmotionDom Emotion;
		readonly OpinionDom OpinionDom;
		readonly SocialStatus.SocialStatusDom SocialStatusDom;
		readonly Core.CoreDom CoreDom;
		/// <summary>
		/// Weights for the offer decision, passed whole to Decision. Its two nodes are in the same
		/// order as the choices added later: a product for accept, then a constant 1 for refuse.
		/// </summary>
		readonly List<ICalculationNode> ChangeAllegianceOfferWeightList;
		/// <summary>
		/// Weights for the request decision: a DecisionFactorSum for accept and a constant 0.01 for
		/// refuse. The refused handler casts element 0 back to DecisionFactorSum, so that element
		/// must keep that type and stay first.
		/// </summary>
		readonly List<ICalculationNode> RequestDecisionWeightList;

		/// <summary>
		/// Looks up every domain from Game.Domains, so those domains must already be registered
		/// before this constructor runs.
		/// </summary>
		public ChangeAllegianceEvent(Game game)
		{
			Game = game;

			Visibility = Game.Domains.Get<VisibilityDom>();
			MoralityDom = Game.Domains.Get<MoralityDom>();
			PoliticsDom = Game.Domains.Get<PoliticsDom>();
			Emotion = Game.Domains.Get<EmotionDom>();
			CoreDom = Game.Domains.Get<Core.CoreDom>();
			OpinionDom = Game.Domains.Get<OpinionDom>();
			SocialStatusDom = Game.Domains.Get<SocialStatus.SocialStatusDom>();

			ChangedAllegianceCrime = new ChangedAllegianceCrime(Game);
			ChangedAllegianceAcceptedCrime = new Morality.ChangedAllegianceAcceptedCrime(Game);

			// The accept weight is 2 multiplied by each factor node. Each approval and kinship
			// factor is clamped into the output range given in its last two arguments, for example
			// 1 down to 0.1 for approval of OldLeader. The three trait nodes each add a fixed
			// multiplier for their trait. The names "Actor", "OldLeader" and "Ruler" must match
			// the keys bound in the RefList in ChangeAllegianceOffer.
			ChangeAllegianceOfferWeightList = new List<ICalculationNode>
			{
				new Multiply( 2f,
					new LinearMapClamp(new AdjSumMutualApprovals(Game, "Actor", "OldLeader"), -2f, 2f, 1f, 0.1f),
					new LinearMapClamp(new AdjSumMutualApprovals(Game, "Actor", "Ruler"), -2f, 2f, 0.5f, 1.5f),
					new LinearMapClamp(new AdjKinshipFactor(Game, "Actor", "OldLeader"), 0f, 1f, 1f, 0.1f),
					new LinearMapClamp(new AdjKinshipFactor(Game, "Actor", "Ruler"), 0f, 1f, 1f, 1.5f),
					new LinearMapClamp(new AdjMoralStrengthFromChoice("Actor"), -1f, 1f, 0.25f, 1.75f),
					new TraitToMultiplier<Greedy>(Game, "Actor", 1.25f),
					new TraitToMultiplier<Proud>(Game, "Actor", 1.25f),
					new TraitToMultiplier<Brave>(Game, "Actor", 1.125f),
					new Heuristics.CalcPWCFromFactionStrength(Game, "Actor", "OldLeader") ),
				new ConstantValue( 1 )
			};

			// Arguments alternate between a node and a string key. The final IfThenElse has no key
			// after it. It only applies when the NewLeader's faction counts itself at war with the
			// Actor's faction.
			RequestDecisionWeightList = new List<ICalculationNode>
			{
				new DecisionFactorSum(Game,
					new LinearMapClamp(new Heuristics.RandomBasedOnCharID("Actor"), 0f, 1f, -0.1f, 0.1f), "!Politics.ChangeAllegianceRequest.NewLeaderApproval",
					new LinearMapClamp(new AdjApprovalTo(Game, "Actor", "NewLeader"), -1f, 1f, -1f, 1f), "!Politics.ChangeAllegianceRequest.OldLeaderApproval",
					new LinearMapClamp(new AdjApprovalTo(Game, "Actor", "OldLeader"), -1f, 1f, 1f, -1f), "!DecisionFactor.UnshownReason",
					new LinearMapClamp(new AdjKinshipFactor(Game, "Actor", "NewLeader"), 0f, 0.85f, 0f, 0.25f), "!Politics.ChangeAllegianceRequest.KinshipReason",
					new LinearMapClamp(new AdjKinshipFactor(Game, "Actor", "OldLeader"), 0f, 0.85f, 0f, -0.25f), "!Politics.ChangeAllegianceRequest.MoralReason",
					new LinearMapClamp(new AdjMoralStrengthFromChoice("Actor"), -1f, 1f, -1f, 1f), "!Politics.ChangeAllegianceRequest.StrengthReason",
					new LinearMapClamp(new Heuristics.CalcPWCFromFactionStrength(Game, "NewLeader", "OldLeader"), 0f, 1f, 0.5f, -0.5f), "!DecisionFactor.UnshownReason",
					new IfThenElse( c => c.GetFaction("NewLeader").Get<Politics.Wars.Components.FactionWars>().IsConsideredAtWarWith(c.GetFaction("Actor")),
						new LinearMapClamp( new Combat.AI.PWCSystemDefense("NewLeader", "Actor" ), 0f, 0.2f, 0.25f, 0 ) )),
				new ConstantValue(0.01f)
			};
		}

		/// <summary>
		/// The checks run from cheapest to most specific. Every failure except the border test
		/// returns InvalidHide, so only a non-bordering target is shown to the player with a
		/// reason. invalidReason may be null.
		/// </summary>
		internal Engine.Actions.VisibleValidity CanRequestChangeAllegiance(Character actor, StarSystem starSystem, Text.LazyText invalidReason)
		{
			if (actor == null || starSystem == null)
				return Engine.Actions.VisibleValidity.InvalidHide;
			if (!actor.IsCurrent() || !actor.IsLeader())
				return Engine.Actions.VisibleValidity.InvalidHide;
			if (starSystem.IsCapitalSystem())
				return Engine.Actions.VisibleValidity.InvalidHide;
			if (actor.GetFaction() == starSystem.Faction)
				return Engine.Actions.VisibleValidity.InvalidHide;
			// The helper repeats the null, capital and same-faction checks, but those cases have
			// already returned above. Only the proximity result can fail here.
			if (!IsTargetBorderingNonCapitalSystem(actor.GetFaction(), starSystem))
			{
				if (invalidReason != null)
					invalidReason.Append(starSystem, " is not a system that borders your faction");
				return Engine.Actions.VisibleValidity.InvalidShow;
			}
			return Engine.Actions.VisibleValidity.Valid;
		}

		/// <summary>
		/// The destination faction's current leader makes this decision. The locals are captured
		/// when the offer is made, and the accept and refuse lambdas close over them, so they may
		/// be stale by the time a choice runs.
		/// </summary>
		internal void ChangeAllegianceOffer(House rulingHouse, Faction destinationFaction)
		{
			StarSystem homeSystem = rulingHouse.HomeSystem;
			Faction faction = rulingHouse.GetFaction();
			Character currentLeader = faction.GetCurrentLeader();
			Character legalLeader = faction.GetLegalLeader();
			Character destinationCurrentLeader = destinationFaction.GetCurrentLeader();
			Character currentRuler = rulingHouse.GetCurrentHead();

			// Makes the destination's leaders aware of the house heads before the decision puts
			// those characters in front of them.
			Visibility.EnsureAwarenessOf(destinationFaction.LeaderList, rulingHouse.HeadList);

			Dictionary<string, object> nominalParameters = new Dictionary<string, object>
			{
				{ "OfferingCharacter", currentRuler },
				{ "SourceFaction", faction },
				{ "DestinationFaction", destinationFaction },
			};

			// Binds "OldLeader" and "Ruler" for the nodes in ChangeAllegianceOfferWeightList.
			Decision decision = new Decision(destinationCurrentLeader, ChangeAllegianceOfferWeightList,
				new RefList{{"OldLeader", currentLeader},{"Ruler", currentRuler}} );
			decision.AddChoice(new DecisionChoice(Game, "Politics.ChangeAllegianceOffer.AcceptChoice",
				() => ChangeAllegiance(currentRuler, destinationCurrentLeader),
				new DecisionChoice.Config
				{
					ParameterDictionary = nominalParameters,
					MoralActOutcomes = MoralityDom.GetOutcomes( ChangedAllegianceAcceptedCrime.GetMoralActs( destinationCurrentLeader, legalLeader, homeSystem) ),
					SuggestedInfoList = new List<SuggestedInfo>
					{
						new SuggestedInfo( homeSystem ),
						new SuggestedInfo( faction, typeof(Core.Panels.RulersPanel) ),
					},
				}
			));
			decision.AddChoice(new DecisionChoice(Game, "Politics.ChangeAllegianceOffer.RefuseChoice",
				() => ChangeAllegianceOfferRefused(rulingHouse, destinationFaction),
				new DecisionChoice.Config
				{
					SuggestedInfoList = new List<SuggestedInfo>
					{
						new SuggestedInfo( homeSystem ),
						new SuggestedInfo( faction, typeof(Core.Panels.RulersPanel) ),
					},
					TitleKey = "General.RefuseOffer"
				}
			));

			EventUpdate update = Game.Events.OpenUpdate( "ChangeAllegianceOfferUpdate", ContextWhileOpen.Normal, StoryAbstraction.TightDependent );
			update.SetLocation( homeSystem );
			update.AddRelatedCharacter( currentRuler, MinimumImportance.PlayerOnly );
			update.AddRelatedCharacter( destinationCurrentLeader, MinimumImportance.PlayerOnly );
			update.SetParameter("Ruler", currentRuler);
			update.SetParameter("StarSystem", homeSystem);
			update.SetParameter("SourceFaction", faction);
			update.SetParameter("DestinationFaction", destinationFaction);


			// The update opened above is closed as the decision's own event, so its parameters
			// accompany the choice.
			Game.Events.CloseAsDecision( update, decision );
		}

		/// <summary>
		/// The house's current head makes this decision, with "OldLeader" and "NewLeader" bound for
		/// RequestDecisionWeightList.
		/// </summary>
		public void ChangeAllegianceRequest(House rulingHouse, Faction destinationFaction)
		{
			StarSystem homeSystem = rulingHouse.HomeSystem;
			Faction faction = rulingHouse.GetFaction();
			Character currentLeader = faction.GetCurrentLeader();
			Character legalLeader = faction.GetLegalLeader();
			Character destinationCurrentLeader = destinationFaction.GetCurrentLeader();
			Character destinationLegalLeader = destinationFaction.GetLegalLeader();
			Character currentRuler = rulingHouse.GetCurrentHead();

			Visibility.EnsureAwarenessOf( rulingHouse.HeadList, destinationFaction.LeaderList );

			Dictionary<string, object> nominalParameters = new Dictionary<string, object>
			{
				{ "OfferingCharacter", destinationCurrentLeader },
				{ "SourceFaction", faction },
				{ "DestinationFaction", destinationFaction },
			};

			Decision decision = new Decision(currentRuler, RequestDecisionWeightList,
				new RefList{{"OldLeader", currentLeader},{"NewLeader", destinationCurrentLeader}} );
			decision.AddChoice(new DecisionChoice(Game, "Politics.ChangeAllegianceRequest.AcceptChoice",
				() => ChangeAllegiance( currentRuler, destinationLegalLeader ),
				new DecisionChoice.Config
				{
					ParameterDictionary = nominalParameters,
					MoralActOutcomes = MoralityDom.GetOutcomes( ChangedAllegianceCrime.GetMoralActs( currentRuler, legalLeader, destinationFaction) ),
				}
			));
			decision.AddChoice(new DecisionChoice(Game, "Politics.ChangeAllegianceRequest.RefuseChoice",
				() => ChangeAllegianceRequestRefused(rulingHouse, destinationFaction),
				new DecisionChoice.Config
				{
					TitleKey = "General.RefuseRequest"
				}
			));

			// No update is passed here, unlike the offer path.
			Game.Events.CloseAsDecision( null, decision );
		}

		/// <summary>
		/// Turns the two characters into a house and a faction at call time, then runs the main
		/// overload.
		/// </summary>
		public void ChangeAllegiance( Character currentRuler, Character destinationAnyLeader )
		{
			House sourceHouse = currentRuler.House;
			Faction destinationFaction = destinationAnyLeader.GetFaction();
			ChangeAllegiance( sourceHouse, destinationFaction );
		}

		public void ChangeAllegiance( House rulingHouse, Faction destinationFaction )
		{
			StarSystem homeSystem = rulingHouse.HomeSystem;
			Faction faction = rulingHouse.GetFaction();
			Character currentLeader = faction.GetCurrentLeader();
			Character legalLeader = faction.GetLegalLeader();
			Character destinationCurrentLeader = destinationFaction.GetCurrentLeader();
			Character destinationLegalLeader = destinationFaction.GetLegalLeader();
			Character currentRuler = rulingHouse.GetCurrentHead();

			// The SystemList counts below are taken after this move. The "- 1" and "+ 1" rebuild
			// the sizes from before the move. For example, if the destination goes from 5 to 6
			// systems and the source from 4 to 3, then GainedFrom is 5, GainedTo is 6, LostFrom is
			// 4 and LostTo is 3.
			CoreDom.EdgeChanges.ChangeFactionOfStarSystem( homeSystem, destinationFaction );

			PoliticsDom.ChangeMasterSubject.ForgiveTrespasses( destinationCurrentLeader, currentRuler );

			EventUpdate update = Game.Events.OpenUpdate( "ChangeAllegianceAcceptedUpdate", ContextWhileOpen.Normal, StoryAbstraction.TightDependent );
			update.SetLocation( homeSystem );
			update.AddRelatedCharacter( currentRuler, MinimumImportance.Medium, "Ruler" );
			update.AddRelatedCharacter( currentLeader, MinimumImportance.Medium );
			update.AddRelatedCharacter( destinationCurrentLeader, MinimumImportance.Medium, "Leader" );
			update.SetParameter("StarSystem", homeSystem);
			update.SetParameter("SourceFaction", faction);
			update.SetParameter("DestinationLeader", destinationCurrentLeader);
			update.SetParameter("DestinationFaction", destinationFaction);
			update.SetParameter("GainedFromSystems", destinationFaction.SystemList.Count() - 1);
			update.SetParameter("GainedToSystems", destinationFaction.SystemList.Count());
			update.SetParameter("LostFromSystems", faction.SystemList.Count() + 1);
			update.SetParameter("LostToSystems", faction.SystemList.Count());

			// Both crimes are triggered on the same update: the ruler's change of allegiance and
			// the destination leader's acceptance of it.
			MoralityDom.TriggerMoralActs( update, ChangedAllegianceCrime.GetMoralActs( currentRuler, legalLeader, destinationFaction ) );
			MoralityDom.TriggerMoralActs( update, ChangedAllegianceAcceptedCrime.GetMoralActs( destinationCurrentLeader, legalLeader, homeSystem ) );

			// Each destination leader receives the gain emotion, with the ruler half responsible.
			// The system count passed is the size before the move.
			foreach (Character winner in destinationFaction.LeaderList)
			{
				Emotion.AddEmotion( new Politics.Emotions.SystemGainedEmotion( Game, update, winner, new List<ResponsibleParty>{ new ResponsibleParty( currentRuler, 0.5f ) }, destinationFaction.SystemList.Count() - 1, new[]{ homeSystem } ) );
			}

			// The gain status event is skipped only when both factions share a League and the
			// destination's current leader is an Archon.
			if (destinationFaction.League != faction.League || !destinationCurrentLeader.IsArchon())
				SocialStatusDom.AddEvent( Politics.Emotions.SystemGainedStatusEvent.Get( Game, update, destinationCurrentLeader, homeSystem ) );

			// Each source leader receives the loss emotion, with responsibility split equally
			// between the destination leader and the ruler. Unlike the gain case, the count passed
			// here is the size after the move.
			foreach (Character loser in faction.LeaderList)
			{
				Emotion.AddEmotion( new Politics.Emotions.SystemLostEmotion( Game, update, loser, 
					ResponsibleParty.Equal(destinationCurrentLeader, currentRuler), 
					new[]{ homeSystem }, faction.SystemList.Count() ) );
			}

			// Only the source's current leader takes the status loss, even though every source
			// leader receives the emotion above.
			SocialStatusDom.AddEvent( Politics.Emotions.SystemLostStatusEvent.Get( Game, update, currentLeader, homeSystem ) );

			Game.Events.CloseUpdate( update );
		}

		/// <summary>
		/// Records a hidden update in which every head of the refused house blames the
		/// destination's legal leader fully.
		/// </summary>
		void ChangeAllegianceOfferRefused(House rulingHouse, Faction destinationFaction)
		{
			Character destinationLegalLeader = destinationFaction.GetLegalLeader();
			Character currentRuler = rulingHouse.GetCurrentHead();

			EventUpdate update = Game.Events.OpenUpdate( "ChangeAllegianceOfferRefusedUpdate", ContextWhileOpen.Normal, StoryAbstraction.TightDependent );
			update.SetLocation( rulingHouse.HomeSystem );
			update.AddRelatedCharacter( currentRuler, "Ruler" );
			update.AddRelatedCharacter( destinationLegalLeader, MinimumImportance.PlayerOnly );
			update.SetParameter("SourceFaction", currentRuler.GetFaction());
			update.IsHidden = true;

			Emotion.AddEventEmotion( update, "ChangeAllegianceOfferRefusedEmotion", rulingHouse.HeadList, new List<ResponsibleParty>{ new ResponsibleParty( destinationLegalLeader, 1 ) } );

			Game.Events.CloseUpdate( update );
		}

		/// <summary>
		/// The reverse of the offer case: every destination leader blames the ruler who refused.
		/// </summary>
		void ChangeAllegianceRequestRefused(House rulingHouse, Faction destinationFaction)
		{
			Character currentLeader = rulingHouse.GetFaction().GetCurrentLeader();
			Character destinationLegalLeader = destinationFaction.GetLegalLeader();
			Character currentRuler = rulingHouse.GetCurrentHead();

			EventUpdate update = Game.Events.OpenUpdate( "ChangeAllegianceRequestRefusedUpdate", ContextWhileOpen.Normal, StoryAbstraction.TightDependent );
			update.SetLocation( rulingHouse.HomeSystem );
			update.AddRelatedCharacter( currentRuler, "Ruler" );
			update.AddRelatedCharacter( destinationLegalLeader, MinimumImportance.PlayerOnly );
			update.SetParameter("OldLeader", currentLeader);
			update.SetParameter("SourceFaction", currentRuler.GetFaction());
			update.SetParameter("DestinationFaction", destinationLegalLeader.GetFaction());

			// Only a player legal leader is told the lowest factor. The key comes from the shared
			// node's most recent evaluation, so it belongs to this refusal only if that node was
			// last evaluated for this decision.
			if (destinationLegalLeader.IsPlayerCharacter())
			{
				update.AddDescription( ((DecisionFactorSum)RequestDecisionWeightList[0]).GetKeyOfLastLowestFactor() );
			}

			update.IsHidden = true;

			Emotion.AddEventEmotion( update, "ChangeAllegianceRequestRefusedEmotion", destinationFaction.LeaderList, new List<ResponsibleParty>{ new ResponsibleParty( currentRuler, 1 ) } );

			Game.Events.CloseUpdate( update );
		}

		/// <summary>
		/// Returns false for null inputs, an unowned or capital target, or a target the faction
		/// already owns. Otherwise the result depends only on the faction's FactionProximity
		/// component.
		/// </summary>
		bool IsTargetBorderingNonCapitalSystem(Faction faction, StarSystem targetSystem)
		{
			if (faction == null || targetSystem == null || targetSystem.Faction == null || targetSystem.IsCapitalSystem() ||
					faction == targetSystem.Faction)
				return false;

			bool targetBordersFaction = faction.Get<Engine.ProximitySys.FactionProximity>().IsNearbyTo(targetSystem);

			return targetBordersFaction;
		}
	}
}
