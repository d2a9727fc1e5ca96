/*
 * Runs the two-step exchange by which one house offers an ambassador to another. Do gives the
 * sending head a decision with a Back choice plus one choice for each eligible member of the
 * Diplomacy role. Picking an ambassador calls SendAmbassadorRequest, which gives the target head
 * an Accept or Refuse decision weighted by AcceptAmbassadorDecisionWeightList. Accept calls
 * SendAmbassadorAccepted and Refuse calls Refused; each opens its own event update and adds
 * emotions. The weight nodes are built once in the constructor and shared by every call.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.DiplomacySys;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.DiplomacySys;
using Telmetra.StarDynasties.Engine.Simulation.Relationships.AI;
using Telmetra.StarDynasties.Engine.Simulation.AdvisorTutorial;
using Telmetra.StarDynasties.Engine.Simulation.Politics.AI;
using Telmetra.StarDynasties.Engine.Simulation.Military.AI;
using Telmetra.StarDynasties.Engine.Simulation.Roles;
using Telmetra.StarDynasties.Engine.Simulation.SecuritySys.AI;

namespace Telmetra.StarDynasties.Engine.Simulation.Diplomacy.Scripts
{
	class SendAmbassadorEvent
	{
		Game Game;
		TutorialDom TutorialDom;
		RolesDom RolesDom;
		DiplomacyDom DiplomacyDom;
		List<ICalculationNode> AcceptAmbassadorDecisionWeightList;
		public ICalculationNode ChooseAmbassadorWeight
		{
			get;
			private set;
		}
		/// <summary>
		/// Fixed relative weight of the Back choice, set against each ambassador's
		/// ChooseAmbassadorWeight; a neutral ambassador scores 1, so Back weighs a quarter of that.
		/// </summary>
		ICalculationNode BackChoiceWeight = new ConstantValue(0.25f);

		public SendAmbassadorEvent(Game game)
		{
			Game = game;
			TutorialDom = Game.Domains.Get<TutorialDom>();
			RolesDom = Game.Domains.Get<RolesDom>();
			DiplomacyDom = Game.Domains.Get<DiplomacyDom>();
			// Product of three mapped factors. Each approval in -1..1 maps linearly to 0..2, and
			// secret-conspirator status maps 0 to 1 and 1 to 0.10. Example: actor approval 0.5
			// gives 1.5, target head approval 0 gives 1, and no conspiracy gives 1, for a weight
			// of 1.5. The same ambassador as a secret conspirator scores 0.15.
			ChooseAmbassadorWeight = new Multiply(new LinearMapClamp(new AdjApprovalTo(Game, "Actor", "Ambassador"), -1, 1, 0, 2), new LinearMapClamp(new ApprovalTo(Game, "TargetHouseCurrentHead", "Ambassador"), -1, 1, 0, 2), new LinearMapClamp(new IsSecretConspiratorCalc(Game, "Ambassador", "Actor", "TargetHouseCurrentHead"), 0, 1, 1, 0.10f)); 
			// Refused casts element 0 of this list to DecisionFactorSum, so the factor sum must
			// stay first. ThreePointMapClamp maps the first, middle and last inputs to the three
			// outputs given. For example, approval of the sending head at -0.25 gives 0, at 1
			// gives 2.25, and at 0.375 gives 1.125. Relative strength at 0.2 gives 1, at 0.65
			// gives 0, and at 0.425 gives 0.5. The stance term only counts when IsLeading() holds
			// for both houses; otherwise it is 0.
			AcceptAmbassadorDecisionWeightList = new List<ICalculationNode>()
			{
				new DecisionFactorSum(Game,
					new LinearMapClamp(new Heuristics.RandomBasedOnCharID("Actor"), 0, 1, -0.1f, 0.1f), "!Diplomacy.AcceptAmbassador.ApprovalReason",
					new ThreePointMapClamp(new AdjApprovalTo(Game, "Actor", "SendingHead"), -1, -0.25f, 1, -2.25f, 0, 2.25f), "!Diplomacy.AcceptAmbassador.ApprovalToMeReason",
					new ThreePointMapClamp(new AdjApprovalTo(Game, "TargetHouse", "Actor"), -1, -0.25f, 1, -1f, 0, 0.75f), "!Diplomacy.AcceptAmbassador.DislikeAmbassadorReason",
					new ThreePointMapClamp(new AdjSumMutualApprovals(Game, "Actor", "Ambassador"), -2, -0.5f, 2, -1.5f, 0, 1), "!Diplomacy.AcceptAmbassador.ApprovalReason",
					new LinearMapClamp(new RelativeDomainStrength(Game, "Actor", "TargetHouse", true, false), 0.2f, 0.65f, 1, 0), "!Diplomacy.AcceptAmbassador.ApprovalReason",
					new IsMasterOfCalc(Game, "TargetHouse","Actor"), "!Diplomacy.AcceptAmbassador.FoeReason",
					new IfThenElse("Faction Friend Foe Analysis", 
					                     (Dictionary<string, object> c) => c.GetHouse("Actor").IsLeading() && c.GetHouse("TargetHouse").IsLeading(), 
					                     new ThreePointMapClamp(new PoliticalStanceCalc(Game, "Actor", "TargetHouse"), -1, 0, 1, -2, 0, 1), 
					                     new ConstantValue("Not both factions", 0))),
				new ConstantValue(0.010f) 
			};
		}

		//AP
		public Cost Cost
		{
			get
			{
				return Cost.AP_Small;
			}
		}

		/// <summary>
		/// Must be called with two houses that both have a current head, because both heads are
		/// read without checks.
		/// </summary>
		public void Do(House sendingHouse, House targetHouse)
		{
			Character sendingHead = sendingHouse.GetCurrentHead();
			Character targetHead = targetHouse.GetCurrentHead();

			if (sendingHead.IsPlayerCharacter() || targetHead.IsPlayerCharacter())
			{
				TutorialDom.EnsureShown<DiplomacyTutorial>();
			}

			// Cost is refunded here, and each ambassador choice below sets Cost to AP_Small again,
			// so the points are spent through that choice. The Back choice sets no Cost.
			Cost.Refund(sendingHead);

			EventUpdate proposalEvent = Game.Events.OpenUpdate("DiplomacySys.SendAmbassadorRequestDecisionUpdate", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
			proposalEvent.SetLocation(sendingHouse.HomeSystem);
			proposalEvent.AddRelatedCharacter(sendingHead, "SendingHead");
			proposalEvent.SetParameter("TargetHouse", targetHouse);

			Decision offerDecision = new Decision(sendingHead, null, new RefList() {
				{ "TargetHouseCurrentHead", targetHead }
			});
			// DoNotFilter keeps Back among the offered choices, so the decision still has a way
			// out when no member qualifies as ambassador.
			offerDecision.AddChoice(new DecisionChoice(Game, "Diplomacy.SendAmbassador.BackChoice", null, new DecisionChoice.Config()
			{
				ParameterDictionary = proposalEvent.GetParameterDictionary(),
				WeightCalculation = BackChoiceWeight,
				DoNotFilter = true
			}));
			// The pooled list is disposed when this block ends. The choices built inside keep only
			// the characters they read from it, not the list itself.
			using (PooledList<Character> possibleAmbassadors = RolesDom.GetHouseMembersInRole(sendingHouse, HouseRole.Diplomacy))
			{
				for (int i = 0; i < possibleAmbassadors.Count; ++i)
				{
					if (DiplomacyDom.CanBeAmbassador(possibleAmbassadors[i]))
					{
						// A per-iteration local, so each lambda captures its own ambassador rather
						// than the loop index.
						Character diplomat = possibleAmbassadors[i];
						var options = new Dictionary<string, object>
						{
							{ "Ambassador", possibleAmbassadors[i] },
							{ "TargetHouse", targetHouse }
						};

						offerDecision.AddChoice(new DecisionChoice(Game, "Diplomacy.SendAmbassador.ChooseAmbassadorChoice", () => { SendAmbassadorRequest(diplomat, targetHouse); }, new DecisionChoice.Config()
						{
							Cost = Cost.AP_Small,
							ParameterDictionary = options,
							WeightCalculation = ChooseAmbassadorWeight,
							ExtendContext = new RefList() { { "Ambassador", possibleAmbassadors[i] } },
							RelatedCharacterList = new List<Character>() { possibleAmbassadors[i] },
							SuggestedInfoList = new List<SuggestedInfo>()
							{
								new SuggestedInfo(possibleAmbassadors[i]),
								new SuggestedInfo(targetHead)
							}
						}));
					}
				}
			}
			Game.Events.CloseAsDecision(proposalEvent, offerDecision, false);
		}

		/// <summary>
		/// Runs when the sending head picks an ambassador. The sending house is taken from the
		/// ambassador's House rather than passed in.
		/// </summary>
		public void SendAmbassadorRequest(Character ambassador, House targetHouse)
		{
			House sendingHouse = ambassador.House;
			Character sendingHead = sendingHouse.GetCurrentHead();
			Character targetHead = targetHouse.GetCurrentHead();

			EventUpdate requestEvent = Game.Events.OpenUpdate("DiplomacySys.SendAmbassadorRequestUpdate", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
			requestEvent.SetLocation(sendingHouse.HomeSystem);
			requestEvent.AddRelatedCharacter(sendingHead, "SendingHead");
			requestEvent.AddRelatedCharacter(ambassador, "Ambassador");
			requestEvent.SetParameter("AskedHead", targetHead);

			// Awareness is set up before the decision is built, so the target head knows both the
			// ambassador and the sending head when choosing. Only the target-ambassador link is
			// made mutual.
			VisibilityDom visibilityDom = Game.Domains.Get<VisibilityDom>();
			visibilityDom.EnsureMutualAwareness(targetHead, ambassador);
			visibilityDom.EnsureAwarenessOf(targetHead, sendingHead);

			// The target head decides, weighted by the shared list. The context adds SendingHead
			// and Ambassador, the names the list's nodes read.
			Decision offerDecision = new Decision(targetHead, AcceptAmbassadorDecisionWeightList, new RefList() 
			{ 
				{ "SendingHead", sendingHead },
				{ "Ambassador", ambassador }
			});
			offerDecision.AddChoice(new DecisionChoice(Game, "Diplomacy.SendAmbassador.AcceptChoice", () => { SendAmbassadorAccepted(ambassador, targetHouse); }, new DecisionChoice.Config()
			{
				SuggestedInfoList = new List<SuggestedInfo>()
				{
					new SuggestedInfo(targetHead),
					new SuggestedInfo(ambassador)
				},
				TitleKey = "General.AcceptOffer"
			}));

			offerDecision.AddChoice(new DecisionChoice(Game, "Diplomacy.SendAmbassador.RefuseChoice", () => { Refused(targetHead, ambassador); }, new DecisionChoice.Config()
			{
				SuggestedInfoList = new List<SuggestedInfo>()
				{
					new SuggestedInfo(targetHead),
					new SuggestedInfo(ambassador)
				},
				TitleKey = "General.RefuseOffer"
			}));

			Game.Events.CloseAsDecision(requestEvent, offerDecision, false);
		}

		/// <summary>
		/// Acceptance applies the actual DiplomacyDom.SendAmbassador change. Then the sending head
		/// gets an emotion that holds the asked head solely responsible.
		/// </summary>
		public void SendAmbassadorAccepted(Character ambassador, House targetHouse)
		{
			Character askedHead = targetHouse.GetCurrentHead();
			// The sending head is taken from the ambassador, not recomputed from a house argument.
			Character sendingHead = ambassador.GetCurrentHead();

			EventUpdate answerUpdate = Game.Events.OpenUpdate("DiplomacySys.AmbassadorAcceptedUpdate", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
			answerUpdate.SetLocation(askedHead.Location);
			answerUpdate.AddRelatedCharacter(ambassador, MinimumImportance.Lowest, "Ambassador");
			answerUpdate.AddRelatedCharacter(askedHead, MinimumImportance.High, "AskedHead");
			answerUpdate.AddRelatedCharacter(sendingHead, MinimumImportance.High, "SendingHead");
			// With Minimum, the ambassador's Lowest setting sits alongside the High settings of
			// both heads.
			answerUpdate.ImportanceAlgorithm = UpdateImportanceAlgo.Minimum;
			Game.Domains.Get<DiplomacyDom>().SendAmbassador(ambassador, targetHouse);

			EmotionDom emotionDom = Game.Domains.Get<EmotionDom>();
			emotionDom.AddEventEmotion(answerUpdate, "DiplomacySys.AmbassadorAcceptedEmotion", sendingHead, ResponsibleParty.Solely(askedHead), 1f);

			Game.Events.CloseUpdate(answerUpdate);
		}

		/// <summary>
		/// Both the sending head and the ambassador receive a refusal emotion, each blaming only
		/// the asked head.
		/// </summary>
		private void Refused(Character askedHead, Character ambassador)
		{
			Character sendingHead = ambassador.GetCurrentHead();

			EventUpdate refuseDecision = Game.Events.OpenUpdate("DiplomacySys.AmbassadorRefusedUpdate", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
			refuseDecision.SetLocation(askedHead.Location);
			refuseDecision.AddRelatedCharacter(askedHead, MinimumImportance.High, "AskedHead");
			refuseDecision.AddRelatedCharacter(ambassador, MinimumImportance.Lowest, "Ambassador");
			refuseDecision.AddRelatedCharacter(sendingHead, MinimumImportance.High, "SendingHead");
			refuseDecision.ImportanceAlgorithm = UpdateImportanceAlgo.Minimum;

			if (sendingHead.IsPlayerCharacter())
			{
				// Names the factor that was lowest on the last evaluation of the shared factor
				// sum. This is only meaningful if that evaluation was for this refusal, and the
				// text is shown only when the sending head is the player.
				refuseDecision.AddDescription(((DecisionFactorSum)AcceptAmbassadorDecisionWeightList[0]).GetKeyOfLastLowestFactor());
			}

			EmotionDom emotionDom = Game.Domains.Get<EmotionDom>();
			emotionDom.AddEventEmotion(refuseDecision, "DiplomacySys.AmbassadorRefusedEmotion", sendingHead, ResponsibleParty.Solely(askedHead), 1f);
			emotionDom.AddEventEmotion(refuseDecision, "DiplomacySys.RefusedAsAmbassadorEmotion", ambassador, ResponsibleParty.Solely(askedHead), 1f);

			Game.Events.CloseUpdate(refuseDecision);
		}
	}
}
