/*
 * Moves houses, their heads and their members when a house passes to a new legal head, and merges
 * one house into another. TransferHouse is the entry point. It sorts the case by whether the new
 * head is legal and by the house's type, hands off to one of the private transfer methods, and may
 * then queue a coronation gathering. Those methods call MergeHouse, which publishes pre- and
 * post-merge events and moves each living member through ChangeHouse. ChangeHouse in turn moves
 * the dependents found by GetChangeHouseDependents. Many changes are made inside an open event
 * update, so their effects nest under that story entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Simulation.ArrestDom.Components;
using Telmetra.StarDynasties.Engine.Simulation.Claims.Panels;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Gatherings;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Emotions;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Events;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Scripts;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Wars;
using Telmetra.StarDynasties.Engine.Simulation.SocialStatus;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Text.Parsing;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Scripts
{
	class HouseManagement
	{
		private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(HouseManagement));

		/// <summary>
		/// Two equal weights of 1, one for each of the two choices added to the pick-home-system
		/// decision, so neither choice is favoured. The list is static and shared by every such
		/// decision.
		/// </summary>
		private static List<ICalculationNode> PickHomeSystemDecisionWeightList = new List<ICalculationNode>
		{
			new ConstantValue(1f), new ConstantValue(1f)
		};

		/// <summary>
		/// Published after every merge made through MergeHouse, besides the events on the two
		/// houses, for listeners that want all merges rather than one house's.
		/// </summary>
		public HouseMergePostEvent HouseMergePostEvent { get; private set; }

		private Game Game;
		private PoliticsDom PoliticsDom;
		private EmotionDom Emotion;
		private WarDom Wars;
		private KinshipDom Kinship;
		private PersonalDom Personal;
		private RolesDom Roles;
		private CoreDom CoreDom;
		private SocialStatusDom SocialStatusDom;
		private GatheringsDom GatheringsDom;

		/// <summary>
		/// Each domain is looked up once here, so the methods below use whatever instances
		/// Game.Domains returns at construction.
		/// </summary>
		public HouseManagement(Game game)
		{
			Game = game;
			PoliticsDom = Game.Domains.Get<PoliticsDom>();
			Emotion = Game.Domains.Get<EmotionDom>();
			Wars = Game.Domains.Get<WarDom>();
			Kinship = Game.Domains.Get<KinshipDom>();
			Personal = Game.Domains.Get<PersonalDom>();
			Roles = Game.Domains.Get<RolesDom>();
			CoreDom = Game.Domains.Get<CoreDom>();
			SocialStatusDom = Game.Domains.Get<SocialStatusDom>();
			GatheringsDom = Game.Domains.Get<GatheringsDom>();
			HouseMergePostEvent = new HouseMergePostEvent();
		}

		/// <summary>
		/// A character for whom IsLegal() is false is moved into the house and made its legal head
		/// in one update, named as a new-house update when the house had no legal head. Otherwise
		/// the path depends on the house's type, and any type other than Noble or Ruling takes the
		/// leading-house path, the only one that receives notLossIfPlayerHouse.
		/// </summary>
		public void TransferHouse(House house, Character character,
			Character responsibleCharacter, bool notLossIfPlayerHouse)
		{
			// Read before any change so the end of the method can tell whether the head actually
			// changed.
			Character previousHead = house.GetCurrentHead();
			if (!character.IsLegal())
			{
				EventUpdate update = Game.Events.OpenUpdate("Core.HouseManagementEvents.TransferHouseUpdate",
					ContextWhileOpen.Normal,
					StoryAbstraction.TightDependent);
				update.SetLocation(house.HomeSystem, null);
				update.AddRelatedCharacter(character, "Character");
				update.SetParameter("House", house);
				if (house.LegalHead == null)
				{
					update.UpdateName = "Core.HouseManagementEvents.TransferNewHouseUpdate";
				}
				// ChangeHouse runs first so the character belongs to the house before SetLegalHead
				// names them its head.
				ChangeHouse(character, house, null);
				PoliticsDom.Head.SetLegalHead(character, house, responsibleCharacter);
				Game.Events.CloseUpdate(update);
			}
			else if (house.GetHouseType() == HouseType.Noble)
			{
				TransferAristocraticHouseToLegalHead(house, character, responsibleCharacter);
			}
			else if (house.GetHouseType() == HouseType.Ruling)
			{
				TransferRulingHouseToLegalHead(house, character, responsibleCharacter);
			}
			else
			{
				TransferLeadingHouseToLegalHead(house, character,
					responsibleCharacter, notLossIfPlayerHouse);
			}

			// A coronation is queued only when the head changed and the house leads a faction of
			// two or more systems; a one-system faction gets none.
			if (house.GetCurrentHead() != previousHead && house.IsLeading() &&
			    house.GetFaction().SystemList.Count > 1)
			{
				// Queued rather than run now, so it happens after the transfer's updates close.
				// TriggerCoronationGathering checks the conditions again because they may have
				// changed by then.
				Game.Events.QueueEvent(() => { TriggerCoronationGathering(house); });
			}
		}

		public void TriggerCoronationGathering(House leadingHouse)
		{
			// An acting head suppresses the gathering. The current head is the single listed
			// character, held in a pooled list that is returned on leaving the using block.
			if (leadingHouse != null && leadingHouse.IsLeading() &&
			    leadingHouse.GetFaction().SystemList.Count > 1 &&
			    leadingHouse.GetActingHead() == null)
			{
				using (var characterList = PooledList<Character>.Get(1))
				{
					characterList.Add(leadingHouse.GetCurrentHead());

					GatheringsDom.DoMajor(leadingHouse,
						new ParamedKeyedScript(Game,
							"Inheritance.CoronationOccasion",
							leadingHouse.GetCurrentHead(), null),
						GatheringsDom.ExpectedHousePattern.VassalsAndPoliticallyNearby,
						characterList,
						"Coronation");
				}
			}
		}

		/// <summary>
		/// A legal head from a noble house is handled by TransferLeadingHouseToAristocraticHead.
		/// Otherwise the two factions are joined and the head picks which home system to keep. The
		/// transfer house is merged into the head's house, and the leftover system gets a newly
		/// generated ruling house whose head is chosen by appointment.
		/// </summary>
		private void TransferLeadingHouseToLegalHead(House transferHouse,
			Character legalHead, Character responsibleCharacter, bool notLossIfPlayerHouse)
		{
			House headHouse = legalHead.House;
			HouseType headHouseType = headHouse.GetHouseType();
			StarSystem headSystem = headHouse.HomeSystem;
			Faction headFaction = headSystem.Faction;
			StarSystem transferSystem = transferHouse.HomeSystem;
			Faction transferFaction = transferSystem.Faction;

			if (headHouseType == HouseType.Noble)
			{
				TransferLeadingHouseToAristocraticHead(transferHouse, legalHead,
					responsibleCharacter, notLossIfPlayerHouse);
			}
			else
			{
				EventUpdate update = Game.Events.OpenUpdate("Core.HouseManagementEvents.TransferHouseUpdate",
					ContextWhileOpen.Normal,
					StoryAbstraction.TightDependent);
				update.SetLocation(transferSystem, null);
				update.AddRelatedCharacter(legalHead, "Character");
				update.SetParameter("House", transferHouse);

				if (headHouseType == HouseType.Ruling)
				{
					// A ruling head's house takes the leading house's name and flag, and its home
					// system moves into the transfer faction. headFaction is reassigned so the
					// code that follows uses the faction now holding the head system.
					headHouse.CopyNameAndFlagFrom(transferHouse);
					CoreDom.EdgeChanges.ChangeFactionOfStarSystem(headSystem, transferFaction,
						true);
					headFaction = transferFaction;

					Emotion.AddEmotion(new HeadRankChangedEmotion(Game, update, legalHead,
						responsibleCharacter == null
							? null : new List<ResponsibleParty>
							{
								new ResponsibleParty(responsibleCharacter, 1f)
							},
						HouseType.Ruling, HouseType.Leading));
				}
				else
				{
					int oldNumSystems;
					int newNumSystems;

					// Merge keeps its first argument, so the head's faction absorbs the other one
					// unless only the transfer faction is a master faction. In that case the
					// head's faction is absorbed, and the head's house takes the transfer house's
					// name and flag and makes its home system the capital.
					if (headFaction.IsMasterFaction() || !transferFaction.IsMasterFaction())
					{
						// In both branches oldNumSystems is the head faction's count before the
						// merge and newNumSystems is the surviving faction's count after it. The
						// emotion therefore reports the head's side going from, say, 3 systems to
						// the merged total.
						oldNumSystems = headFaction.SystemList.Count();
						PoliticsDom.Faction.Merge(headFaction, transferFaction, false);
						newNumSystems = headFaction.SystemList.Count();
					}
					else
					{
						oldNumSystems = headFaction.SystemList.Count();
						PoliticsDom.Faction.Merge(transferFaction, headFaction, false);
						// The count is read from transferFaction, which survives this merge.
						newNumSystems = transferFaction.SystemList.Count();
						headHouse.CopyNameAndFlagFrom(transferHouse);
						CoreDom.EdgeChanges.SetCapitalSystem(headSystem);
					}

					Emotion.AddEmotion(new FactionGainedEmotion(Game, update, legalHead,
						responsibleCharacter == null
							? null : new List<ResponsibleParty>
							{
								new ResponsibleParty(responsibleCharacter, 1f)
							},
						oldNumSystems, newNumSystems));
				}

				// The player-house switch is checked only when notLossIfPlayerHouse is set; in
				// each such call in this class, the house that survives the merge is passed
				// second.
				if (notLossIfPlayerHouse)
				{
					CoreDom.PlayerManagement.CheckSwitchPlayerHouse(transferHouse, headHouse);
				}
				Game.Events.CloseUpdate(update);

				//Pick home system between your home system and the transfer house's home system.
				//the other becomes a planetary title.
				EventUpdate decisionUpdate = Game.Events.OpenUpdate(
					"PickHomeSystemDecisionUpdate", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
				decisionUpdate.SetLocation(headSystem, null);
				decisionUpdate.AddRelatedCharacter(legalHead, MinimumImportance.PlayerOnly);
				decisionUpdate.SetParameter("StarSystem", headSystem);
				decisionUpdate.SetParameter("TargetStarSystem", transferSystem);

				// Both choices are weighted by the static list, one entry each.
				var decision = new Decision(legalHead,
					PickHomeSystemDecisionWeightList, null);
				
				// Change: the head's house moves its home to the transfer system, which is made a
				// capital if it is not one, and the head's house is set as its ruling house.
				decision.AddChoice(new DecisionChoice(Game, "HouseManagement.PickHomeSystem.ChangeChoice",
					sequence: () =>
					{
						EventUpdate choiceUpdate = Game.Events.OpenUpdate(
							"HouseManagement.PickHomeSystem.ChangeUpdate",
							ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
						choiceUpdate.SetLocation(transferSystem, "StarSystem");
						choiceUpdate.AddRelatedCharacter(legalHead, MinimumImportance.Low, "Character");
						CoreDom.EdgeChanges.ChangeHomeSystemOfHouse(headHouse, transferSystem);

						if (!transferSystem.IsCapitalSystem())
						{
							CoreDom.EdgeChanges.SetCapitalSystem(transferSystem);
						}
						CoreDom.EdgeChanges.SetRulingHouse(headHouse);
						Game.Events.CloseUpdate(choiceUpdate);
					}, config: new DecisionChoice.Config
					{
						ParameterDictionary = decisionUpdate.GetParameterDictionary(),
						SuggestedInfoList = new List<SuggestedInfo>
							{new SuggestedInfo(headSystem, typeof(SystemClaimsPanel)),
							new SuggestedInfo(transferSystem, typeof(SystemClaimsPanel))}
					}));
				// Keep: the transfer house's home becomes the head's system, made capital if
				// needed, and the head's house stays where it is.
				decision.AddChoice(new DecisionChoice(Game, "HouseManagement.PickHomeSystem.KeepChoice",
					sequence: () =>
					{
						CoreDom.EdgeChanges.ChangeHomeSystemOfHouse(transferHouse, headSystem);
						if (!headSystem.IsCapitalSystem())
						{
							CoreDom.EdgeChanges.SetCapitalSystem(headSystem);
						}
					}, config: new DecisionChoice.Config
					{
						ParameterDictionary = decisionUpdate.GetParameterDictionary(),
						SuggestedInfoList = new List<SuggestedInfo>
							{new SuggestedInfo(headSystem, typeof(SystemClaimsPanel)),
								new SuggestedInfo(transferSystem, typeof(SystemClaimsPanel))}
					}));

				Game.Events.CloseAsDecision(decisionUpdate, decision, false);

				// Whichever of the two systems the head's house does not hold as home at this
				// point is left over for the new ruling house.
				StarSystem newHomeSystem = headHouse.HomeSystem == headSystem ? transferSystem : headSystem;

				// The transfer house's members join the head's house, and MergeHouse then clears
				// the transfer house's home system.
				MergeHouse(headHouse, transferHouse, responsibleCharacter);

				House newHouse;

				// NewHouseArgs is pooled and released by the using block, so args must not be used
				// after it.
				using (NewHouseArgs args = NewHouseArgs.Get(newHomeSystem))
				{
					args.SetAsRulingHouse = true;
					newHouse = PoliticsDom.GenerateNew.NewHouse(args);
				}

				// The game-over check runs once the merge and the new house exist. The head of the
				// merged house is then asked to appoint a head for the new house on the leftover
				// system.
				CoreDom.PlayerManagement.CheckForGameOver();
				PoliticsDom.Head.AppointHead.AppointDecision(
					false, headHouse.GetCurrentHead(), newHomeSystem, newHouse);
			}
		}

		/// <summary>
		/// The noble house's home moves to the transfer system and the noble house is folded into
		/// the leading house, which survives with the character as legal head, so the head rises
		/// from Noble to Leading rank. No faction merge or home-system choice takes place on this
		/// path.
		/// </summary>
		private void TransferLeadingHouseToAristocraticHead(House transferHouse,
			Character legalHead, Character responsibleCharacter, bool notLossIfPlayerHouse)
		{
			House headHouse = legalHead.House;
			StarSystem transferSystem = transferHouse.HomeSystem;

			EventUpdate update = Game.Events.OpenUpdate("Core.HouseManagementEvents.TransferHouseUpdate",
				ContextWhileOpen.Normal,
				StoryAbstraction.TightDependent);
			update.SetLocation(transferSystem, null);
			update.AddRelatedCharacter(legalHead, "Character");
			update.SetParameter("House", transferHouse);

			CoreDom.EdgeChanges.ChangeHomeSystemOfHouse(headHouse, transferSystem);

			MergeHouse(transferHouse, headHouse, responsibleCharacter);

			PoliticsDom.Head.SetLegalHead(legalHead, transferHouse, responsibleCharacter);
			Emotion.AddEmotion(new HeadRankChangedEmotion(Game, update, legalHead,
				responsibleCharacter == null
					? null : new List<ResponsibleParty>
					{
						new ResponsibleParty(responsibleCharacter, 1f)
					},
				HouseType.Noble, HouseType.Leading));

			if (notLossIfPlayerHouse)
			{
				CoreDom.PlayerManagement.CheckSwitchPlayerHouse(headHouse, transferHouse);
			}
			Game.Events.CloseUpdate(update);
			CoreDom.PlayerManagement.CheckForGameOver();
		}

		/// <summary>
		/// A ruler keeps their own house and is asked to appoint someone to the ruling house; if
		/// the ruler also leads, the transfer system first joins their faction. A non-ruler's house
		/// moves to the transfer system and is merged into the ruling house, which they then head,
		/// rising from Noble to Ruling.
		/// </summary>
		private void TransferRulingHouseToLegalHead(House transferHouse,
			Character legalHead, Character responsibleCharacter)
		{
			House headHouse = legalHead.House;
			Faction headFaction = headHouse.GetFaction();
			StarSystem transferSystem = transferHouse.HomeSystem;

			if (legalHead.IsRuler())
			{
				if (legalHead.IsLeader())
				{
					CoreDom.EdgeChanges.ChangeFactionOfStarSystem(transferSystem, headFaction, true);
				}
				PoliticsDom.Head.AppointHead.AppointDecision(
					true, headHouse.GetCurrentHead(), transferSystem, transferHouse);
			}
			else
			{
				EventUpdate update = Game.Events.OpenUpdate("Core.HouseManagementEvents.TransferHouseUpdate",
					ContextWhileOpen.Normal,
					StoryAbstraction.TightDependent);
				update.SetLocation(transferSystem, null);
				update.AddRelatedCharacter(legalHead, "Character");
				update.SetParameter("House", transferHouse);

				CoreDom.EdgeChanges.ChangeHomeSystemOfHouse(headHouse, transferSystem);

				MergeHouse(transferHouse, headHouse, responsibleCharacter);

				PoliticsDom.Head.SetLegalHead(legalHead, transferHouse, responsibleCharacter);
				Emotion.AddEmotion(new HeadRankChangedEmotion(Game, update, legalHead,
					responsibleCharacter == null
						? null : new List<ResponsibleParty>
						{
							new ResponsibleParty(responsibleCharacter, 1f)
						},
					HouseType.Noble, HouseType.Ruling));
				Game.Events.CloseUpdate(update);
			}
		}

		/// <summary>
		/// A noble house that shares the legal head's home system is absorbed into the head's
		/// house, with the emotion weighted 0.1 for a ruler and 1 for anyone else. A noble house
		/// elsewhere goes to appointment by the head of the character's house.
		/// </summary>
		private void TransferAristocraticHouseToLegalHead(House transferHouse,
			Character legalHead, Character responsibleCharacter)
		{
			House legalHouse = legalHead.House;
			if (legalHouse == null)
			{
				FrameworkExtensions.DebugBreak();
			}
			HouseType legalHouseType = legalHouse.GetHouseType();
			StarSystem transferSystem = transferHouse.HomeSystem;

			if (legalHouse.HomeSystem == transferSystem)
			{
				EventUpdate update = Game.Events.OpenUpdate("Core.HouseManagementEvents.TransferHouseUpdate",
					ContextWhileOpen.Normal,
					StoryAbstraction.TightDependent);
				update.SetLocation(transferSystem, null);
				update.AddRelatedCharacter(legalHead, "Character");
				update.SetParameter("House", transferHouse);

				Emotion.AddEventEmotion(update, "GainedAristocraticHouseEmotion", legalHead,
					responsibleCharacter == null
						? null : new List<ResponsibleParty>
						{
							new ResponsibleParty(responsibleCharacter, 1f)
						},
					legalHead.IsRuler() ? .1f : 1f);

				// Member moves here pass no blamed character, even when responsibleCharacter is
				// set.
				MergeHouse(legalHouse, transferHouse, null);
				Game.Events.CloseUpdate(update);
			}
			else
			{
				PoliticsDom.Head.AppointHead.AppointDecision(
					false, legalHouse.GetCurrentHead(), transferSystem, transferHouse);
			}
		}

		/// <summary>
		/// Both houses receive the same args object in each phase, pre-event first. Subscribers
		/// therefore see the houses before any member moves and again after all have moved.
		/// </summary>
		public void MergeHouse(House masterHouse, House otherHouse, Character blamedCharacter)
		{
			var args = new HouseMergePreEventArgs(masterHouse, otherHouse);
			masterHouse.Get<HouseMergePreEvent>().Publish(args);
			otherHouse.Get<HouseMergePreEvent>().Publish(args);

			// ToList takes a snapshot because ChangeHouse changes members' houses while the loop
			// runs.
			foreach (Character character in otherHouse.LivingMemberList.ToList())
			{
				// Each member's change is marked as replacing the previous story edge. A dependent
				// moved along with an earlier member opens no update, and an edge set for it would
				// go to the next update opened after the merge (the defeat decision's, say).
				if (character.House != masterHouse)
				{
					Game.Events.SetNextChildEdge(StoryAbstraction.Replace);
					ChangeHouse(character, masterHouse, blamedCharacter);
				}
			}
			
			var postArgs = new HouseMergePostEventArgs(masterHouse, otherHouse);
			masterHouse.Get<HouseMergePostEvent>().Publish(postArgs);
			otherHouse.Get<HouseMergePostEvent>().Publish(postArgs);
			HouseMergePostEvent.Publish(postArgs);
			
			// Run last so post-merge subscribers still see otherHouse with its home system.
			CoreDom.EdgeChanges.ChangeHomeSystemOfHouse(otherHouse, null);
		}

		/// <summary>
		/// A living character who heads no house may move to any other house.
		/// </summary>
		internal bool CanChangeHouse(Character character, House house)
		{
			return character != null && house != null && character.IsAlive() && !character.IsHead() && character.House != house;
		}

		/// <summary>
		/// The update stays open while dependents are moved recursively, so their updates nest
		/// under this one. Recursion ends because a moved character no longer belongs to the house
		/// being left, which every dependent must. A character under arrest keeps their hosting
		/// house.
		/// </summary>
		internal void ChangeHouse(Character character, House house, Character blamedCharacter = null)
		{
			var previousHouse = character.House;
			if (previousHouse != house)
			{
				EventUpdate update = Game.Events.OpenUpdate("Politics.ChangeHouseUpdate", ContextWhileOpen.Normal,
					StoryAbstraction.TightDependent);
				update.SetLocation(house.HomeSystem, null);
				update.AddRelatedCharacter(character, "Character");
				update.SetParameter("House", house);
				CoreDom.EdgeChanges.ChangeHouseOfCharacter(character, house, blamedCharacter);
				if (!character.IsUnderArrest())
				{
					CoreDom.EdgeChanges.ChangeHostingHouse(character, house);
				}

				// Dependents are produced lazily, so moves made during the loop affect later
				// checks. Once the spouse has moved, a shared child is no longer held back by that
				// spouse. A child already moved through the spouse's own ChangeHouse fails the
				// house test and is skipped.
				foreach (Character child in GetChangeHouseDependents(character, previousHouse))
				{
					ChangeHouse(child, house, blamedCharacter);
				}
				Game.Events.CloseUpdate(update);
			}
		}

		/// <summary>
		/// Nothing is moved here, so a child whose other parent is alive and still in the house is
		/// skipped. For example, a spouse who is not legal and two shared minor children give a
		/// count of 1.
		/// </summary>
		internal int GetNumDependentIfChangeHouse(Character character)
		{
			return GetChangeHouseDependents(character, character.House).Count();
		}

		/// <summary>
		/// Yields the spouse if the spouse is in the house being left and is not legal. Then it
		/// yields each living minor child who is not legal, is still in that house and has no other
		/// living parent there. A child with both parents in the house stays with the parent who is
		/// not moving.
		/// </summary>
		public IEnumerable<Character> GetChangeHouseDependents(Character character,
			House houseBeingLeft)
		{
			Character spouse = Personal.GetSpouse(character);
			if (spouse != null && spouse.House == houseBeingLeft && !spouse.IsLegal())
			{
				yield return spouse;
			}

			foreach (Character child in character.ChildList)
			{
				if (child.IsAlive() && !Personal.IsAdult(child) && !child.IsLegal() &&
				    child.House == houseBeingLeft)
				{
					// Identifies which of the child's parents is the character, then takes the
					// other parent.
					Character parent = child.Father == character ? child.Father : child.Mother;
					Character otherParent = child.Father == parent ? child.Mother : child.Father;
					if (otherParent != null && otherParent.IsAlive() &&
					    otherParent.House == houseBeingLeft)
					{
						continue;
					}
					yield return child;
				}
			}
		}

		public void EndCurrentResponsibility(Character character, Character blamedCharacter)
		{
		}
	}
}
