/*
 * Runs a knockout martial contest at a gathering: each accepted house and then the hosting house
 * pick a champion, the contestants are shuffled and paired into rounds, and the final placings are
 * handed to the gathering and turned into emotions and social status. Hold opens a parent event
 * update and calls Intro, PickChampions, Contest and ShowOutcome in that order. Champion choices
 * reach the bracket through gathering.AddContestant, which Contest later reads back through
 * ContestantList. In each match both sides pick a strategy that scales their strength and the
 * injury risk. gathering.IsRuined is checked after every match to stop early, and ShowOutcome
 * reads the Winner and DistinguishedList that ContestResults leaves on the gathering.
 */
using System;
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Politics.AI;
using Telmetra.StarDynasties.Engine.Roles;
using Telmetra.StarDynasties.Engine.Simulation.Politics.AI.Calculations;
using Telmetra.StarDynasties.Engine.Simulation.Roles;
using Telmetra.StarDynasties.Engine.Simulation.Roles.AI;
using Telmetra.StarDynasties.Engine.Simulation.Traits.AI;
using Telmetra.StarDynasties.Engine.Simulation.Traits.Core;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Simulation.Gatherings.Logic
{
	using Telmetra.StarDynasties.Engine.HealthSys;
	using Telmetra.StarDynasties.Engine.Simulation.Combat;
	using Telmetra.StarDynasties.Engine.Simulation.Emotion;
	using Telmetra.StarDynasties.Engine.Simulation.Kinship.AI;
	using Telmetra.StarDynasties.Engine.Simulation.Relationships.AI;

	using SocialStatus;

	internal class MartialContest
	{
		private readonly Game Game;
		private readonly EmotionDom EmotionDom;
		private readonly SocialStatusDom SocialStatusDom;
		private readonly VisibilityDom VisibilityDom;
		private readonly ContestInjuriesAndDeath InjuriesAndDeath;

		private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(MartialContest));

		/// <summary>
		/// Decision weights for the champion pick: ChooseMyselfWeight for the head fighting in
		/// person, ChooseChampionWeight for each eligible participant, and ChooseNoChampionWeight
		/// for the fallback added only when nothing else is offered.
		/// </summary>
		private ICalculationNode ChooseMyselfWeight;
		private ICalculationNode ChooseChampionWeight;
		private ICalculationNode ChooseNoChampionWeight;

		/// <summary>
		/// Used three ways: it weights the Brave trait and the host bias when a head picks
		/// themselves, and it scales happiness into fighting power in a match. For example, power 4
		/// with cached happiness 0.8 becomes 4 + 4 * 0.8 * 0.25 = 4.8.
		/// </summary>
		private const float HappinessPerformanceMultiplier = 0.25f;

		/// <summary>
		/// Indexed by (int)ContestStrategy, so the entries must stay in the enum's order: Normal 1,
		/// Aggressive 1.25, Throw 0.25. An Aggressive fighter with power 4 fights at 5, and one who
		/// throws fights at 1.
		/// </summary>
		private static readonly List<float> StrategyStrengthMultiplier = new List<float>
		{
			1f,
			1.25f,
			0.25f,
		};

		/// <summary>
		/// Also indexed by (int)ContestStrategy. The match multiplies both sides' entries together,
		/// so two Aggressive fighters give 4, Aggressive against Throw gives 1, and two Throws give
		/// 0.25.
		/// </summary>
		private static readonly List<float> StrategyInjuryMultiplier = new List<float>
		{
			1f,
			2f,
			0.5f,
		};

		/// <summary>
		/// The numeric value of each member is used as a list index into the multiplier tables, and
		/// GetStrategy adds its choices in this same order, so reordering the members breaks both.
		/// </summary>
		private enum ContestStrategy
		{
			Normal,
			Aggressive,
			Throw,
		}

		/// <summary>
		/// GetStrategy turns this into the MatchImportance context value: Normal 0, Important 0.5,
		/// Final 1.
		/// </summary>
		private enum MatchImportance
		{
			Normal,
			Important,
			Final,
		}

		/// <summary>
		/// Weights for the three strategy choices, in the order GetStrategy adds them: Normal,
		/// Aggressive, Throw. Normal always gets 0.2. The other two are sums wrapped in Heaviside.
		/// Aggressive rises with an even win chance, with match importance and with the opposing
		/// head's dislike, and it falls for friends and kin of the opponent. Throw starts at -0.25
		/// and rises for approval of the opponent, for kinship and for low win chances. Brave and
		/// Cowardly only count when the contestant is the house head.
		/// </summary>
		private List<ICalculationNode> ContestStrategyWeightList;

		public MartialContest(Game game)
		{
			Game = game;
			EmotionDom = Game.Domains.Get<EmotionDom>();
			SocialStatusDom = Game.Domains.Get<SocialStatusDom>();
			VisibilityDom = Game.Domains.Get<VisibilityDom>();
			InjuriesAndDeath = new ContestInjuriesAndDeath(Game);

			// The inner sum adds political comfort, 0.25 for Brave, military skill, the host bias
			// (0.25 when this head hosts) and half of security skill. It is then cubed and clamped
			// to 0..10. For example, military 1 and security 0.5 with nothing else give 1.25, and
			// 1.25 cubed is about 1.95. Any sum above about 2.15 reaches the cap of 10.
			ChooseMyselfWeight
				= new Clamp(
					0f, 10f,
					new Sum(new ICalculationNode[]
					{
						new Cube(
							new Sum(new ICalculationNode[]
							{
								new FactorPoliticalComfortHeuristic(
									Game, new ConstantValue(-0.2f), "Actor", null,
									-0.2f, 0.2f, 0.6f, 3f, 1f,
									HappinessPerformanceMultiplier),
								new Multiply(
									HappinessPerformanceMultiplier,
									new ICalculationNode[]
									{
										new HasTrait<Brave>(Game, "Actor"),
									}),
								new SkillLevelInRoleCalc(
									Game, "Actor", "MilRole"),
								new GetValueCalc("Is Host Bias", "IsHostBias"),
								new Multiply(0.5f, new ICalculationNode[]
								{
									new SkillLevelInRoleCalc(
										Game, "Actor", "SecRole"),
								}),
							})),
					})
				);

			// Built from the same skills as the self weight, but with no clamp. A participant with
			// military 2 and security 1 gets 2.5 cubed, about 15.6, which outweighs even a capped
			// self weight of 10.
			ChooseChampionWeight
				= new Cube(new Sum(new ICalculationNode[]
				{
					new SkillLevelInRoleCalc(Game, "Champion", "MilRole"),
					new Multiply(0.5f, new ICalculationNode[]
					{
						new SkillLevelInRoleCalc(
							Game, "Champion", "SecRole"),
					}),
				}));

			ChooseNoChampionWeight = new ConstantValue(1f);

			ContestStrategyWeightList = new List<ICalculationNode>
			{
				new ConstantValue(0.2f),
				new Heaviside(
					new Sum(new ICalculationNode[]
					{
						new ThreePointMap( // Let's try to win!
							new GetValueCalc(
								"Chance of Winning", "WinChance"),
							0.35f, 0.50f, 0.65f, 0f, 0.5f, 0f),
						new LinearMapClamp( // Step up if it matters.
							new GetValueCalc(
								"Importance of Match", "MatchImportance"),
							0f, 1f, 0f, 0.5f),
						new Multiply(new ICalculationNode[]
						{
							new LinearMapClamp(  // Kill if they is dislked.
								new AdjApprovalTo(
									Game, "OpponentHead", "Actor"),
								0f, 0.25f, -0.5f, 0f),
							new TraitToMultiplier<Proud>(
								Game, "OpponentHead", 1.25f),
							new IfThenElse(  // Kill if its worth it.
								"Am Fighting Head Directly?",
								(Dictionary<string, object> c)
									=> c["OpponentHead"] == c["Opponent"],
								new ConstantValue(1f),
								new ConstantValue(0.5f)),
							new LinearMap(  // Kill if there is a vacancy.
								new ImportanceOfBeingLikedBy(Game,
									"OpponentHead"),
								0f, 1f, 0f, 1f),
						}),
						new LinearMapClamp(  // Step up for friends.
							new AdjApprovalTo(
								Game, "Actor", "Opponent"),
							0f, 1f, 0f, -0.125f),
						new LinearMapClamp(  // Step up for kin.
							new AdjKinshipFactor(
								Game, "Actor", "Opponent", false),
							0f, 1f, 0f, -0.125f),
						new IfThenElse(
							(Dictionary<string, object> c)
								=> (bool)c["IsHead"],
							new LinearMapClamp(
								new HasTrait<Brave>(Game, "Actor"),
								-1f, 1f, -0.25f, 0.25f),
							new ConstantValue(0f)),
					})),
				new Heaviside(
					new Sum(new ICalculationNode[]
					{
						new ConstantValue(-0.25f),
						new Multiply(new ICalculationNode[]
						{
							new LinearMapClamp(
								new AdjApprovalTo(
									Game, "OpponentHead", "Actor"),
								0f, 0.25f, 0.5f, 0f),
							new TraitToMultiplier<Proud>(
								Game, "OpponentHead", 1.25f),
							new IfThenElse(
								"Am Fighting Head Directly?",
								(Dictionary<string, object> c)
									=> c["OpponentHead"] == c["Opponent"],
								new ConstantValue(1f),
								new ConstantValue(0.5f)),
							new LinearMap(
								new ImportanceOfBeingLikedBy(Game,
									"OpponentHead"),
								0f, 1f, 0f, 1f),
						}),
						new LinearMap(
							new GetValueCalc(
								"Importance of Match", "MatchImportance"),
							0f, 1f, 0f, -0.25f),
						new LinearMapClamp(
							new GetValueCalc(
								"Chance of Winning", "WinChance"),
							0f, 0.25f, 0.25f, 0f),
						new LinearMapClamp(
							new AdjApprovalTo(
								Game, "Actor", "Opponent"),
							0f, 1f, 0f, 0.125f),
						new LinearMapClamp(
							new AdjKinshipFactor(
								Game, "Actor", "Opponent", false),
							0f, 1f, 0f, 0.125f),
						new IfThenElse(
							(Dictionary<string, object> c)
								=> (bool)c["IsHead"],
							new LinearMapClamp(
								new HasTrait<Cowardly>(Game, "Actor"),
								-1f, 1f, -0.25f, 0.25f),
							new ConstantValue(0f)),
					})),
			};
		}

		/// <summary>
		/// Does nothing unless at least three houses accepted. The parent update provides no
		/// context of its own. Each step opens its own child updates, and
		/// CopyPresentationFromLastChild runs before the parent closes, after ShowOutcome has
		/// opened the last child.
		/// </summary>
		public void Hold(Gathering gathering)
		{
			if (gathering.AcceptedHouseList.Count >= 3)
			{
				EventUpdate eventUpdate
					= Game.Events.OpenUpdate(
						"Gatherings.TournamentUpdate",
						ContextWhileOpen.DoesntProvideContext,
						StoryAbstraction.TightDependent);
				eventUpdate.SetParameter("Occasion", gathering.Occasion);

				Intro(gathering);
				PickChampions(gathering);
				Contest(gathering);
				ShowOutcome(gathering);

				Game.Events.CopyPresentationFromLastChild();
				Game.Events.CloseUpdate(eventUpdate);
			}
		}

		private void Intro(Gathering gathering)
		{
			EventUpdate eventUpdate
				= Game.Events.OpenUpdate(
					"Gatherings.TournamentUpdate",
					ContextWhileOpen.Normal,
					StoryAbstraction.TightDependent);
			eventUpdate.SetLocation(gathering.HostingHouse.HomeSystem, null);
			eventUpdate.AddRelatedCharacter(gathering.Host,
				MinimumImportance.Highest);
			// Honored characters are only attached when there are three or fewer of them.
			if (gathering.HonoredCharacterList.Count <= 3)
			{
				eventUpdate.AddRelatedCharacters(
					gathering.HonoredCharacterList,
					MinimumImportance.High);
			}
			eventUpdate.SetParameter("Occasion", gathering.Occasion);
			// The player is shown the intro as a participant only when the player is not the host.
			if (gathering.Host != Game.PlayerCharacter
				&& gathering.ParticipantList.Contains(Game.PlayerCharacter))
			{
				eventUpdate.AddShownAdditionalToCharacter(
					Game.PlayerCharacter, true);
			}
			Game.Events.CloseUpdate(eventUpdate);
		}

		private void PickChampions(Gathering gathering)
		{
			// Every accepted house picks first, and the hosting house picks after the loop.
			for (int i = 0; i < gathering.AcceptedHouseList.Count; ++i)
			{
				House house = gathering.AcceptedHouseList[i];
				PickChampion(gathering, house);
			}

			PickChampion(gathering, gathering.HostingHouse);
		}

		/// <summary>
		/// Builds one decision owned by the house head. Its context maps MilRole and SecRole to the
		/// Military and Security roles, which the skill calculations in the weights look up.
		/// </summary>
		private void PickChampion(Gathering gathering, House house)
		{
			Character head = house.GetCurrentHead();

			EventUpdate eventUpdate
				= Game.Events.OpenUpdate(
					"Gatherings.PickChampionDecisionUpdate",
					ContextWhileOpen.Normal,
					StoryAbstraction.TightDependent);
			eventUpdate.SetLocation(gathering.HostingHouse.HomeSystem, null);

			Decision champDecision
				= new Decision(head, null,
					new RefList
					{
						{ "MilRole", HouseRole.Military },
						{ "SecRole", HouseRole.Security },
					});

			// An ill head cannot offer themselves as champion.
			if (!head.IsIll())
			{
				champDecision.AddChoice(new DecisionChoice(Game,
					"Gatherings.MyOwnChampionChoice",
					delegate()
					{
						PickChampion(gathering, house, head);
					},
					new DecisionChoice.Config
					{
						WeightCalculation
							= ChooseMyselfWeight,
						ExtendContext
							= new RefList
							{
								{ "IsHostBias",
									gathering.Host == head
									? HappinessPerformanceMultiplier
									: 0f },
							}
					}));
			}

			using (PooledList<Character> participants
				= gathering.GetParticipants(house))
			{
				for (int i = 0; i < participants.Count; ++i)
				{
					// A champion must be a participant of this house who is adult, not ill, and
					// neither the organizer nor the head; the head is covered by the choice above.
					if (gathering.Organizer != participants[i]
						&& participants[i] != head
						&& participants[i].IsAdult()
						&& !participants[i].IsIll())
					{
						Character champion = participants[i];

						champDecision.AddChoice(new DecisionChoice(Game,
							"Gatherings.PickChampionChoice",
						delegate()
						{
							PickChampion(gathering, house, champion);
						},
						new DecisionChoice.Config
						{
							RelatedCharacter
								= champion,
							ParameterDictionary
								= new Dictionary<string, object>
								{
									{ "Champion", champion },
								},
							WeightCalculation
								= ChooseChampionWeight,
							ExtendContext
								= new RefList
								{
									{ "Champion", champion }
								}
						}));
					}
				}
			}

			// The no-champion choice is only added when every other option was ruled out, so the
			// decision never has zero choices. Picking it adds no contestant.
			if (champDecision.NumChoices == 0)
			{
				champDecision
					.AddChoice(new DecisionChoice(Game,
						"Gatherings.NoChampionChoice",
						delegate()
						{
							// DO NOTHING.
						},
						new DecisionChoice.Config
						{
							WeightCalculation
								= ChooseNoChampionWeight,
						}));
			}

			Game.Events.CloseAsDecision(eventUpdate, champDecision, false);
		}

		/// <summary>
		/// Registers the chosen character in the contest, then reports the pick. When
		/// champion.IsCurrent() is true only a ruler-is-champion update is raised; otherwise the
		/// champion gets an emotion with the head held solely responsible.
		/// </summary>
		private void PickChampion(
			Gathering gathering,
			House house,
			Character champion)
		{
			gathering.AddContestant(champion);

			if (champion.IsCurrent())
			{
				Character head = house.GetCurrentHead();

				EventUpdate eventUpdate
					= Game.Events.OpenUpdate(
						"Gatherings.RulerIsChampionUpdate",
						ContextWhileOpen.Normal,
						StoryAbstraction.TightDependent);
				eventUpdate.SetLocation(gathering.HostingHouse.HomeSystem,
					null);
				eventUpdate.AddRelatedCharacter(head,
					MinimumImportance.PlayerOnly, "Ruler");
				Game.Events.CloseUpdate(eventUpdate);
			}
			else
			{
				Character head = house.GetCurrentHead();

				EventUpdate eventUpdate
					= Game.Events.OpenUpdate(
						"Gatherings.PickedChampionUpdate",
						ContextWhileOpen.Normal,
						StoryAbstraction.TightDependent);
				eventUpdate.SetLocation(gathering.HostingHouse.HomeSystem,
					null);
				eventUpdate.AddRelatedCharacter(champion,
					MinimumImportance.PlayerOnly, "Champion");
				eventUpdate.AddRelatedCharacter(head,
					MinimumImportance.PlayerOnly);
				EmotionDom.AddEventEmotion(eventUpdate,
					"Gatherings.PickedAsChampionEmotion",
					champion, ResponsibleParty.Solely(head, 1f), 1f);
				Game.Events.CloseUpdate(eventUpdate);
			}
		}

		/// <summary>
		/// Works on a shuffled copy of the contestants. Counts of 0 to 4 are finished directly.
		/// Larger counts play a round of pairs in which an unpaired last contestant gets a bye and
		/// only winners who are enabled and not ill advance; the survivors are then reshuffled.
		/// Each round leaves at most half the field, rounded up, so the loop ends. For example, 7
		/// contestants play 3 matches plus a bye, leaving at most 4 for the semi-finals.
		/// </summary>
		private void Contest(Gathering gathering)
		{
			using (PooledList<Character> contestList
				= PooledList<Character>.Get(gathering.ContestantList.Count))
			using (PooledList<Character> nextContestList
				= PooledList<Character>.Get(gathering.ContestantList.Count))
			{
				contestList.AddFromList(gathering.ContestantList);

				contestList.Shuffle(Game.Random);

				while (true)
				{
					if (contestList.Count == 0)
					{
						return;
					}
					else if (contestList.Count == 1)
					{
						// A lone contestant is recorded as the winner with no match played.
						gathering.ContestResults(
							true,
							contestList[0],
							null,
							null);
						return;
					}
					else if (contestList.Count == 2)
					{
						Contest(gathering,
							contestList[0],
							contestList[1],
							out Character winner,
							out Character loser,
							MatchImportance.Final);
						if (gathering.IsRuined) return;
						// A loser who is no longer enabled after the match is left out of second
						// place.
						gathering.ContestResults(
							true,
							winner,
							loser.IsEnabled ? loser : null,
							null);
						return;
					}
					else if (contestList.Count == 3)
					{
						Contest(gathering,
							contestList[0],
							contestList[1],
							out Character winner1,
							out Character loser1,
							MatchImportance.Important);
						if (gathering.IsRuined) return;

						// When the first match's winner is ill afterwards, the final is skipped
						// and the result is recorded with a false flag. The first match's winner
						// goes first and the unplayed third contestant goes second.
						if (winner1.IsIll())
						{
							gathering.ContestResults(
								false,
								winner1,
								contestList[2],
								loser1.IsEnabled ? loser1 : null);
							return;
						}
						else
						{
							Contest(gathering,
								winner1,
								contestList[2],
								out Character winner2,
								out Character loser2,
								MatchImportance.Final);
							if (gathering.IsRuined) return;

							Character thirdPlace = null;
							Character fourthPlace = null;

							// The final's loser takes third and the first match's loser takes
							// fourth. If the final's loser is disabled, the first match's loser
							// moves up to third and fourth stays empty.
							if (loser2.IsEnabled)
							{
								thirdPlace = loser2;

								if (loser1.IsEnabled)
								{
									fourthPlace = loser1;
								}
							}
							else if (loser1.IsEnabled)
							{
								thirdPlace = loser1;
							}

							gathering.ContestResults(
								true,
								winner2,
								thirdPlace,
								fourthPlace);
							return;
						}
					}
					else if (contestList.Count == 4)
					{
						// Two semi-finals. Their losers start out as the third- and fourth-place
						// candidates.
						Contest(gathering,
							contestList[0],
							contestList[1],
							out Character winner1,
							out Character thirdPlace,
							MatchImportance.Important);
						if (gathering.IsRuined) return;

						Contest(gathering,
							contestList[2],
							contestList[3],
							out Character winner2,
							out Character fourthPlace,
							MatchImportance.Important);
						if (gathering.IsRuined) return;

						Character thirdPlaceEarner;
						// A loser is fit when enabled and not ill. If neither is fit there is no
						// third place; if one is fit, that one takes it without a match; only when
						// both are fit do they play for it.
						if (!(thirdPlace.IsEnabled
									&& !thirdPlace.IsIll())
							&& !(fourthPlace.IsEnabled
										&& !fourthPlace.IsIll()))
						{
							thirdPlaceEarner = null;
						}
						else if (!(thirdPlace.IsEnabled
									&& !thirdPlace.IsIll()))
						{
							thirdPlaceEarner = fourthPlace;
						}
						else if (!(fourthPlace.IsEnabled
									&& !fourthPlace.IsIll()))
						{
							thirdPlaceEarner = thirdPlace;
						}
						else
						{// if both 3rd place contestants are not ill...
							Contest(gathering,
								thirdPlace,
								fourthPlace,
								out thirdPlaceEarner,
								out Character luckyLoser,
								MatchImportance.Important);
							if (gathering.IsRuined) return;
						}

						bool happened = true;
						Character first, second;
						// If either semi-final winner is ill the final is skipped, happened is
						// false, and the two are ranked in the order the semi-finals were drawn.
						if (winner1.IsIll() || winner2.IsIll())
						{
							first = winner1;
							second = winner2;
							happened = false;
						}
						else
						{
							Contest(gathering,
								winner1,
								winner2,
								out first,
								out second,
								MatchImportance.Final);
							if (gathering.IsRuined) return;
							// A runner-up no longer enabled after the final is replaced by the
							// third-place earner, and third place is left empty.
							if (!second.IsEnabled)
							{
								second = thirdPlaceEarner;
								thirdPlaceEarner = null;
							}
						}

						gathering.ContestResults(
							happened,
							first,
							second,
							thirdPlaceEarner);
						return;
					}
					else
					{
						for (int i = 0; i < contestList.Count; i += 2)
						{
							// An odd contestant at the end of the list gets a bye into the next
							// round.
							if (i == contestList.Count - 1)
							{
								nextContestList.Add(contestList[i]);
							}
							else
							{
								Contest(gathering,
									contestList[i],
									contestList[i + 1],
									out Character winner,
									out Character loser,
									MatchImportance.Normal);
								if (gathering.IsRuined) return;
								// A winner who ends up disabled or ill after the match is
								// eliminated without a replacement, so a round can shrink by more
								// than half.
								if (winner.IsEnabled && !winner.IsIll())
								{
									nextContestList.Add(winner);
								}
							}
						}

						// The two pooled lists are reused for every round, so the next round is
						// copied back into contestList and then reshuffled.
						contestList.Clear();
						contestList.AddFromList(nextContestList);
						contestList.Shuffle(Game.Random);
						nextContestList.Clear();
					}
				}
			}
		}

		/// <summary>
		/// Plays one match. Power is military skill plus half of security skill, raised by
		/// happiness. The base win chance only frames each side's strategy choice; the chosen
		/// strategies rescale both powers, and the rescaled chance decides the roll. For example,
		/// with equal powers of 4, A Aggressive and B Throw fight at 5 against 1.
		/// </summary>
		private void Contest(
			Gathering gathering,
			Character contestantA,
			Character contestantB,
			out Character winner1,
			out Character loser1,
			MatchImportance matchImportance)
		{
			// Makes both contestants, their heads and the host mutually aware before any decision
			// or event refers to them.
			VisibilityDom.EnsureMutualAwareness(
				contestantA, gathering.Host);
			VisibilityDom.EnsureMutualAwareness(
				contestantB, gathering.Host);
			VisibilityDom.EnsureMutualAwareness(
				contestantA, contestantB);
			VisibilityDom.EnsureMutualAwareness(
				contestantA.GetCurrentHead(), contestantB);
			VisibilityDom.EnsureMutualAwareness(
				contestantA, contestantB.GetCurrentHead());
			VisibilityDom.EnsureMutualAwareness(
				contestantA.GetCurrentHead(), contestantB.GetCurrentHead());

			float pwA = 0f;
			pwA += contestantA.Get<CharacterRoles>()
				.GetSkillLevel(HouseRole.Military);
			pwA += contestantA.Get<CharacterRoles>()
				.GetSkillLevel(HouseRole.Security) * 0.5f;

			float pwB = 0f;
			pwB += contestantB.Get<CharacterRoles>()
				.GetSkillLevel(HouseRole.Military);
			pwB += contestantB.Get<CharacterRoles>()
				.GetSkillLevel(HouseRole.Security) * 0.5f;

			pwA += pwA
				* contestantA.Get<CharacterEmotion>()
					.GetHappinessCached()
				* HappinessPerformanceMultiplier;
			pwB += pwB
				* contestantB.Get<CharacterEmotion>()
					.GetHappinessCached()
				* HappinessPerformanceMultiplier;

			float probWinContest = CombatDom.CalcProbWinContest(pwA, pwB);

			ContestStrategy strategyA
				= GetStrategy(gathering, contestantA, contestantB,
					matchImportance, probWinContest);

			// B judges the same match from its side, so it sees 1 minus A's win chance.
			ContestStrategy strategyB
				= GetStrategy(gathering, contestantB, contestantA,
					matchImportance, 1f - probWinContest);

			float adjPwA = pwA * StrategyStrengthMultiplier[(int)strategyA];
			float adjPwB = pwB * StrategyStrengthMultiplier[(int)strategyB];
			float adjProbWinContest
				= CombatDom.CalcProbWinContest(adjPwA, adjPwB);

			ContestStrategy strategyLoser;
			// A wins when the random draw falls below A's adjusted chance.
			if (Game.Random.NextDouble() < adjProbWinContest)
			{
				winner1 = contestantA;
				loser1 = contestantB;
				strategyLoser = strategyB;
			}
			else
			{
				winner1 = contestantB;
				loser1 = contestantA;
				strategyLoser = strategyA;
				// After this flip, adjProbWinContest holds the winner's chance whichever side won,
				// and that is the value passed to the injury step.
				adjProbWinContest = 1f - adjProbWinContest;
			}

			EventUpdate eventUpdate
				= Game.Events.OpenUpdate(
					"Gatherings.TournamentMatchResultUpdate",
					ContextWhileOpen.Normal,
					StoryAbstraction.TightDependent);
			eventUpdate.SetLocation(gathering.HostingHouse.HomeSystem,
				null);
			eventUpdate.AddRelatedCharacter(winner1,
				MinimumImportance.PlayerOnly, "Winner");
			EmotionDom.AddEventEmotion(eventUpdate,
				"Gatherings.TournamentMatchWonEmotion",
				winner1, null, 1f);

			if (!winner1.IsCurrent())
			{
				eventUpdate.AddRelatedCharacter(winner1.GetCurrentHead(),
					MinimumImportance.PlayerOnly);
			}

			eventUpdate.AddRelatedCharacter(loser1,
				MinimumImportance.PlayerOnly,
				"Loser");

			// The lost-match emotion is skipped only when the loser threw the match and
			// loser1.IsCurrent() is true. A champion who threw still gets it.
			if (!(strategyLoser == ContestStrategy.Throw
				&& loser1.IsCurrent()))
			{
				EmotionDom.AddEventEmotion(eventUpdate,
					"Gatherings.TournamentMatchLostEmotion",
					loser1,
					ResponsibleParty.Equal(winner1, winner1.GetCurrentHead()),
					1f);
			}

			if (!loser1.IsCurrent())
			{
				eventUpdate.AddRelatedCharacter(loser1.GetCurrentHead(),
					MinimumImportance.PlayerOnly);

				// The loser's head is not upset by the loss when their champion threw the match.
				if (strategyLoser != ContestStrategy.Throw)
				{
					EmotionDom.AddEventEmotion(eventUpdate,
						"Gatherings.TournamentChampionMatchLostEmotion",
						loser1.GetCurrentHead(),
						ResponsibleParty.Equal(winner1, winner1.GetCurrentHead(),
							loser1),
						1f);
				}
			}

			// The injury multiplier combines both sides' strategies, whichever side won.
			InjuriesAndDeath.Do(
				gathering,
				winner1, loser1,
				adjProbWinContest,
				StrategyInjuryMultiplier[(int)strategyA]
				* StrategyInjuryMultiplier[(int)strategyB]);

			Game.Events.CloseUpdate(eventUpdate);
		}

		/// <summary>
		/// Lets the contestant's head pick a strategy. The context supplies the Opponent,
		/// OpponentHead, MatchImportance, WinChance and IsHead keys that ContestStrategyWeightList
		/// reads, and pwc is the contestant's own win chance.
		/// </summary>
		private ContestStrategy GetStrategy(
			Gathering gathering,
			Character contestant,
			Character opponent,
			MatchImportance matchImportance,
			float pwc)
		{
			EventUpdate eventUpdate
				= Game.Events.OpenUpdate(
					"Gatherings.TournamentMatchUpdate",
					ContextWhileOpen.Normal,
					StoryAbstraction.TightDependent);
			eventUpdate.SetLocation(gathering.HostingHouse.HomeSystem, null);
			eventUpdate.AddRelatedCharacter(contestant,
				MinimumImportance.PlayerOnly, "ChampionA");
			eventUpdate.AddRelatedCharacter(opponent,
				MinimumImportance.PlayerOnly, "ChampionB");
			if (!contestant.IsCurrent())
			{
				eventUpdate.AddRelatedCharacter(contestant.GetCurrentHead(),
					MinimumImportance.PlayerOnly);
			}
			if (!opponent.IsCurrent())
			{
				eventUpdate.AddRelatedCharacter(opponent.GetCurrentHead(),
					MinimumImportance.PlayerOnly);
			}
			float matchImportanceValue = 0f;
			if (matchImportance == MatchImportance.Important)
			{
				eventUpdate.AddDescription("Important");
				matchImportanceValue = 0.5f;
			}
			else if (matchImportance == MatchImportance.Final)
			{
				eventUpdate.AddDescription("Final");
				matchImportanceValue = 1f;
			}

			// The bands are strict, so exactly 0.8 counts as a slight favourite and exactly 0.4
			// counts as the underdog being slightly favoured. For example, 0.7 gives
			// AIsSlightFavourite.
			if (pwc > 0.8f)
				eventUpdate.AddDescription("AIsFavourite");
			else if (pwc > 0.6f)
				eventUpdate.AddDescription("AIsSlightFavourite");
			else if (pwc > 0.4f)
				eventUpdate.AddDescription("Evens");
			else if (pwc > 0.2f)
				eventUpdate.AddDescription("BIsSlightFavourite");
			else
				eventUpdate.AddDescription("BIsFavourite");

			// Returns whatever the chosen delegate wrote. If none of them has run by the time
			// CloseAsDecision returns, the result stays Normal.
			ContestStrategy strategy = ContestStrategy.Normal;
			Decision decision
				= new Decision(
					contestant.GetCurrentHead(),
					ContestStrategyWeightList,
					new RefList
					{
						{ "Opponent", opponent },
						{ "OpponentHead", opponent.GetCurrentHead() },
						{ "MatchImportance", matchImportanceValue },
						{ "WinChance", pwc },
						{ "IsHead", contestant.IsCurrent() },
					});

			decision.AddChoice(new DecisionChoice(Game,
				"Gatherings.Tournament.NormalStrategyChoice",
			delegate()
			{
				strategy = ContestStrategy.Normal;
			},
			new DecisionChoice.Config
			{
				ParameterDictionary
					= eventUpdate.GetParameterDictionary(),
			}));

			decision.AddChoice(new DecisionChoice(Game,
				"Gatherings.Tournament.AggressiveStrategyChoice",
			delegate()
			{
				strategy = ContestStrategy.Aggressive;
			},
			new DecisionChoice.Config
			{
				ParameterDictionary
					= eventUpdate.GetParameterDictionary(),
			}));

			decision.AddChoice(new DecisionChoice(Game,
				"Gatherings.Tournament.ThrowStrategyChoice",
			delegate()
			{
				strategy = ContestStrategy.Throw;
			},
			new DecisionChoice.Config
			{
				ParameterDictionary
					= eventUpdate.GetParameterDictionary(),
			}));

			Game.Events.CloseAsDecision(eventUpdate, decision, false);

			return strategy;
		}

		/// <summary>
		/// A ruined gathering gets a single update that attaches the host and all honored
		/// characters, and it grants no status. Otherwise a result update is raised, or an
		/// inconclusive one when there is no winner. The runners-up and the winner then get
		/// emotions and social status, and so do their heads when IsCurrent() is false for them.
		/// </summary>
		private void ShowOutcome(Gathering gathering)
		{
			if (gathering.IsRuined)
			{
				EventUpdate eventUpdate
					= Game.Events.OpenUpdate(
						"Gatherings.TournamentRuinedUpdate",
						ContextWhileOpen.Normal,
						StoryAbstraction.TightDependent);
				eventUpdate.SetLocation(gathering.HostingHouse.HomeSystem,
					null);
				eventUpdate.AddRelatedCharacter(gathering.Host,
					MinimumImportance.Highest);
				eventUpdate.AddRelatedCharacters(
					gathering.HonoredCharacterList,
					MinimumImportance.Highest);
				eventUpdate.SetParameter("Occasion", gathering.Occasion);

				if (gathering.Host != Game.PlayerCharacter
					&& gathering.ParticipantList.Contains(Game.PlayerCharacter))
				{
					eventUpdate.AddShownAdditionalToCharacter(
						Game.PlayerCharacter, true);
				}

				Game.Events.CloseUpdate(eventUpdate);
			}
			else
			{
				EventUpdate eventUpdate;
				if (gathering.Winner == null)
				{
					eventUpdate
						= Game.Events.OpenUpdate(
							"Gatherings.ContestInconclusiveResultUpdate",
							ContextWhileOpen.Normal,
							StoryAbstraction.TightDependent);
				}
				else
				{
					eventUpdate
						= Game.Events.OpenUpdate(
							"Gatherings.ContestResultUpdate",
							ContextWhileOpen.Normal,
							StoryAbstraction.TightDependent);
				}

				eventUpdate.SetLocation(gathering.HostingHouse.HomeSystem,
					null);
				eventUpdate.SetParameter("Occasion", gathering.Occasion);
				eventUpdate.AddRelatedCharacter(gathering.Host,
					MinimumImportance.PlayerOnly);

				eventUpdate.AddRelatedCharacter(gathering.Winner,
					MinimumImportance.High, "Champion");

				// Makes every participant aware of each distinguished character before they are
				// named in the outcome.
				VisibilityDom.EnsureAwarenessOf(
					gathering.ParticipantList,
					gathering.DistinguishedList);

				// Runners-up are only described when there is more than one distinguished
				// character. Otherwise the description is cleared.
				if (gathering.DistinguishedList.Count > 1)
				{
					var otherDistinguished = new PersistableList<Character>();

					for (int i = 0; i < gathering.DistinguishedList.Count; ++i)
					{
						if (gathering.DistinguishedList[i] != gathering.Winner)
						{
							eventUpdate.AddRelatedCharacter(
								gathering.DistinguishedList[i],
								MinimumImportance.Highest);
							otherDistinguished.Add(
								gathering.DistinguishedList[i]);

							EmotionDom.AddEventEmotion(eventUpdate,
								"Gatherings.ContestRunnerUpEmotion",
								gathering.DistinguishedList[i],
								null, 1f);
							// Each runner-up gains 1 status, and so does their head when they
							// fought as someone else's champion.
							SocialStatusDom.AddEvent(
								"Gatherings.ContestRunnerUpEvent",
								eventUpdate,
								gathering.DistinguishedList[i],
								1);

							if (!gathering.DistinguishedList[i].IsCurrent())
							{
								Character head
									= gathering.DistinguishedList[i]
										.GetCurrentHead();

								EmotionDom
									.AddEventEmotion(eventUpdate,
										"Gatherings.ContestChampionRunnerUpEmotion",
										head,
										ResponsibleParty.Solely(
											gathering.Winner, 1f),
										1f);
								SocialStatusDom.AddEvent(
									"Gatherings.ContestChampionRunnerUpEvent",
									eventUpdate,
									head,
									1);
							}
						}
					}

					eventUpdate.SetParameter("OtherDistinguished",
						otherDistinguished);
				}
				else
				{
					eventUpdate.ClearDescription();
				}

				if (gathering.Winner != null)
				{
					EmotionDom.AddEventEmotion(eventUpdate,
						"Gatherings.ContestWinnerEmotion",
						gathering.Winner, null, 1f);
					// The winner gains 2 status, and their head gains 1 when the winner fought as
					// that head's champion.
					SocialStatusDom.AddEvent(
						"Gatherings.ContestWinnerEvent",
						eventUpdate,
						gathering.Winner, 2);

					if (!gathering.Winner.IsCurrent())
					{
						Character head = gathering.Winner.GetCurrentHead();

						eventUpdate.AddRelatedCharacter(head,
							MinimumImportance.Highest);
						EmotionDom.AddEventEmotion(eventUpdate,
							"Gatherings.ContestChampionWonEmotion",
							head,
							ResponsibleParty.Solely(
								gathering.Winner, 1f),
							1f);
						SocialStatusDom.AddEvent(
							"Gatherings.ContestChampionWonEvent",
							eventUpdate,
							head, 1);
					}
				}

				if (gathering.Host != Game.PlayerCharacter
					&& gathering.ParticipantList.Contains(Game.PlayerCharacter))
				{
					eventUpdate.AddShownAdditionalToCharacter(
						Game.PlayerCharacter, true);
				}

				Game.Events.CloseUpdate(eventUpdate);
			}
		}
	}
}
