/*
 * Runs a peace offer between two factions at war. Do records the offer on the war, builds a
 * decision for the opposing faction's current leader with "Opponent" bound to the offering leader,
 * and posts it as an event with accept and refuse choices. The accept choice runs AcceptPeace,
 * which resolves the attacker's moral act and the defender's grievance, then ends the war. The
 * refuse choice runs RefusePeace, which posts a refusal event and gives the offering faction's
 * leaders an emotion that blames the refusing leader. CanOfferPeace decides beforehand whether an
 * offer may be made at all.
 */
using System;
using System.Linq;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Simulation.Combat.AI;
using Telmetra.StarDynasties.Engine.Simulation.Kinship.AI;
using Telmetra.StarDynasties.Engine.Simulation.Military.AI;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Emotions;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Wars.Components;
using Telmetra.StarDynasties.Engine.Simulation.Relationships.AI;
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Actions;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Wars.Scripts
{
	class OfferPeace
	{
		Game Game;
		WarDom WarDom;
		EmotionDom EmotionDom;
		/// <summary>
		/// The list has two entries: a DecisionFactorSum and a constant. RefusePeace casts entry 0
		/// to DecisionFactorSum, so that entry must stay first and keep its type.
		/// </summary>
		List<ICalculationNode> OfferPeaceDecisionWeights;

		public OfferPeace(Game game)
		{
			Game = game;
			WarDom = Game.Domains.Get<WarDom>();
			EmotionDom = Game.Domains.Get<EmotionDom>();
			// The sum's arguments alternate between calculation nodes and reason keys. Two
			// examples: the character-ID random term maps 0–1 onto -0.1–0.1, and LinearMap sends a
			// powered strength value of 0 to 0.5 and 1 to -0.5, so a value of 0.25 contributes
			// 0.25.
			OfferPeaceDecisionWeights = new List<ICalculationNode>{
				new DecisionFactorSum(
					Game,
					new LinearMapClamp(new Heuristics.RandomBasedOnCharID("Actor"), 0f, 1f, -0.1f, 0.1f), "!Wars.OfferPeace.StrengthReason",
					new LinearMap(
						new Power( 1.5f,
							new CalcPWC(Game,
								new DomainMilitaryStrength(Game, "Actor"),
								new DomainMilitaryStrength(Game, "Opponent"))
							), 0f, 1f, 0.5f, -0.5f
						), "!Wars.OfferPeace.OpportunityReason",
					new LinearMapClamp(new PWCBestNearbySystem( "Opponent"), 0f, 1f, 0.5f, -0.5f), "!Wars.OfferPeace.NoThreatReason",
					new ThreePointMapClamp(new PWCWorstOwnSystemFromTarget("Opponent", false), 0f, 0.5f, 1f, -0.1f, 0f, 0.35f), "!Wars.OfferPeace.NoThreatReason",
					new LinearMapClamp(new PWCWorstOwnSystemFromTarget("Opponent", true), 0.5f, 1f, 0f, 0.15f), "!Wars.OfferPeace.ApprovalReason",
					new ThreePointMapClamp(new AdjApprovalTo(Game, "Actor", "Opponent"), -1f, 0f, 1f, -1f, 0f, 0.5f), "!Wars.OfferPeace.KinshipReason",
					new LinearMapClamp( new AdjKinshipFactor(Game, "Actor", "Opponent", false), 0f, 0.85f, 0f, 0.25f)
				),
				//Offset to get some negative decisions
				new ConstantValue(0.01f),
			};
		}

		#region CanOfferPeace
		internal bool CanOfferPeace(Character actor, Faction faction)
		{
			// Passes no reason text and returns true only for Valid. InvalidShow, such as an
			// implicit war, also gives false.
			return this.CanOfferPeace(actor, faction, null) == VisibleValidity.Valid;
		}

		internal VisibleValidity CanOfferPeace(Character actor, Faction faction, LazyText invalidReason)
		{
			// The checks run in order: missing input, an actor who is not a current leader, or no
			// war with the faction each hide the option. Only an implicit war shows the option as
			// invalid with a reason.
			if (actor == null || faction == null)
				return VisibleValidity.InvalidHide;

			if (!actor.IsLeader() || !actor.IsCurrent())
				return VisibleValidity.InvalidHide;

			FactionWars factionWars = actor.GetFaction().Get<FactionWars>();
			if (!factionWars.IsConsideredAtWarWith(faction))
				return VisibleValidity.InvalidHide;

			if (factionWars.IsImplicitlyAtWarWith(faction))
			{
				// invalidReason is optional, so a caller can check validity without building text.
				if (invalidReason != null)
					invalidReason.Append(actor, " cannot agree a seperate peace with ", faction);

				return VisibleValidity.InvalidShow;
			}

			return VisibleValidity.Valid;
		}
		#endregion CanOfferPeace

		#region AcceptPeace
		public void Do(War war, Faction offeringFaction)
		{
			Character offeringCharacter = offeringFaction.GetCurrentLeader();
			Character consideringCharacter = war.GetOpposingFaction(offeringFaction).GetCurrentLeader();

			war.PeaceOffered();

			//Create Decision
			Decision decision = new Decision(
				consideringCharacter,
				OfferPeaceDecisionWeights,
				new RefList{
					{ "Opponent", offeringCharacter },
				});

			// Both choice lambdas capture the war and the offering faction and run only when the
			// considering leader picks that choice. Each choice points to the offering leader's
			// justice panel and the offering faction's wars panel.
			decision.AddChoice(new DecisionChoice(
				Game,
				"Politics.Wars.PeaceOffer.AcceptChoice",
				()=> AcceptPeace(war, offeringFaction),
				new DecisionChoice.Config{SuggestedInfoList = new List<SuggestedInfo>{
					new SuggestedInfo(offeringCharacter, typeof(Simulation.Morality.JusticePanel)),
					new SuggestedInfo(offeringFaction, typeof(WarsPanel)),
					}})
			);

			decision.AddChoice(new DecisionChoice(
				Game,
				"Politics.Wars.PeaceOffer.RefuseChoice",
				()=> RefusePeace(war, offeringFaction),
				new DecisionChoice.Config{SuggestedInfoList = new List<SuggestedInfo>{
					new SuggestedInfo(offeringCharacter, typeof(Simulation.Morality.JusticePanel)),
					new SuggestedInfo(offeringFaction, typeof(WarsPanel)),
					}})
			);

			EventUpdate eUpdate = Game.Events.OpenUpdate("Politics.Wars.PeaceOffer.OfferUpdate");
			eUpdate.SetLocation(offeringFaction.CapitalSystem);
			eUpdate.AddRelatedCharacter(offeringCharacter, "OfferingCharacter");
			// The considering leader is attached with PlayerOnly importance.
			eUpdate.AddRelatedCharacter(consideringCharacter, MinimumImportance.PlayerOnly);

			//Post Event
			Game.Events.CloseAsDecision(eUpdate, decision);
			return;
		}

		/// <summary>
		/// This is public because AcceptPeaceNegotiable.Accepted calls it directly, without going
		/// through the decision.
		/// </summary>
		public void AcceptPeace(War war, Faction offeringFaction)
		{
			Character offeringCharacter = offeringFaction.GetCurrentLeader();
			Faction acceptingFaction = war.GetOpposingFaction(offeringFaction);
			Character acceptingCharacter = acceptingFaction.GetCurrentLeader();

			EventUpdate eUpdate  = Game.Events.OpenUpdate("Politics.Wars.PeaceOffer.AcceptedUpdate", StoryAbstraction.LeakyDependent);
			eUpdate.SetLocation(acceptingFaction.CapitalSystem);
			eUpdate.AddRelatedCharacter(acceptingCharacter, MinimumImportance.Low);
			eUpdate.AddRelatedCharacter(offeringCharacter, MinimumImportance.Low);
			eUpdate.SetParameter("OfferingEntity", offeringFaction.GetLeagueIfMaster());
			eUpdate.SetParameter("AcceptingEntity", acceptingFaction.GetLeagueIfMaster());
			// The moral act and the grievance are settled before war.End runs. Either may be null,
			// and then that step is skipped.
			if (war.AttackerMoralAct != null)
			{
				war.AttackerMoralAct.PostProcess();
			}
			if (war.DefenderGrievance != null)
			{
				war.DefenderGrievance.Remove();
			}
			// Sets the story edge for the next child event, which comes from war.End, before the
			// update is closed.
			Game.Events.SetNextChildEdge(StoryAbstraction.Replace);
			war.End(null, War.EndCelebration.Major, War.EndCelebration.Minor);
			Game.Events.CloseUpdate(eUpdate);
		}
		#endregion AcceptPeace

		#region RefusePeace
		void RefusePeace(War war, Faction offeringFaction)
		{
			Character offeringCharacter = offeringFaction.GetCurrentLeader();
			Faction consideringFaction = war.GetOpposingFaction(offeringFaction);
			Character consideringCharacter = consideringFaction.GetCurrentLeader();

			EventUpdate eUpdate = Game.Events.OpenUpdate("Politics.Wars.PeaceOffer.RefusedUpdate", StoryAbstraction.LeakyDependent);
			eUpdate.SetLocation(consideringFaction.CapitalSystem);
			eUpdate.AddRelatedCharacter(consideringCharacter, MinimumImportance.High, "ConsideringCharacter");
			eUpdate.AddRelatedCharacter(offeringCharacter, MinimumImportance.High, "OfferingCharacter");
			// Only a player who made the offer gets a description, taken from the weight sum's
			// GetKeyOfLastLowestFactor.
			if (offeringCharacter.IsPlayerCharacter())
			{
				eUpdate.AddDescription(((DecisionFactorSum)OfferPeaceDecisionWeights[0]).GetKeyOfLastLowestFactor());
			}

			// The refusing leader carries full responsibility (weight 1), and every leader of the
			// offering faction receives the emotion.
			List<ResponsibleParty> respPartyList = new List<ResponsibleParty>{new ResponsibleParty(consideringCharacter, 1f)};
			EmotionDom.AddEventEmotion(eUpdate, "Politics.Wars.PeaceOffer.OfferRefusedEmotion", offeringFaction.LeaderList, respPartyList, 1f);

			Game.Events.CloseUpdate(eUpdate);
			return;
		}
		#endregion RefusePeace
	}
}
