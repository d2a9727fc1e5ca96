/*
 * Runs one round of combat between an attacking and a defending fleet. Do picks a tactic for each
 * side, either by asking the player through PlayerSelectTacticRequested or by scoring every
 * available tactic with TacticUtility. It records the picks and their effects on Combat, then runs
 * the counter, damage and post-damage steps, which call back into this round through ICombatRound
 * to get rolls and strengths and to damage the real fleets. It then sets Result and, when the
 * player takes part, waits for FinishRound. Instances are pooled, so Get resets every per-round
 * field.
 */
using System;
using System.Collections.Generic;
using log4net;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.RevisedTutorial;
using Telmetra.StarDynasties.Engine.Simulation.Combat.Components;
using Telmetra.StarDynasties.Engine.Simulation.Combat.CombatResolution.TacticEffects;
using Telmetra.StarDynasties.Engine.Simulation.Combat.Logic;
using Telmetra.StarDynasties.Engine.Simulation.Military;
using Telmetra.StarDynasties.Engine.Simulation.Roles;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Simulation.Combat.CombatResolution.Round
{
	public class CombatRound : DisposablePooledObject, ICombatRound
	{
		private static ILog Log = LogManager.GetLogger(typeof(CombatRound));

		/// <summary>
		/// AI "utility" calculation object. Almost everything about it is internal.
		/// </summary>
		private readonly TacticUtility Utility;

		private readonly object LockObj = new object();

		private CombatDom CombatDom;

		private Tactic PlayerSelectedTactic;

		/// <summary>
		/// Set by FinishRound. Do blocks on it after raising RoundCompleted, and Get clears it for
		/// each new round.
		/// </summary>
		private bool IsPlayerFinishedWithRound;

		public Tactic _AttackerTactic;

		public Tactic _DefenderTactic;

		private static readonly bool IsLoggingAI = true;

		/// <summary>
		/// Combat is assigned before CombatDom because the Game property reads through Combat. The
		/// steps are built once in the constructor and only reset here, because a pooled round
		/// keeps them across uses.
		/// </summary>
		internal static CombatRound Get(Combat combat, int roundNumber)
		{
			CombatRound round = Get<CombatRound>(() => new CombatRound());
			round.Combat = combat;
			round.RoundNumber = roundNumber;
			round.IsPlayerFinishedWithRound = false;
			round.Result = CombatRoundResult.Inconclusive;
			round.CombatDom = round.Game.Domains.Get<CombatDom>();
			round.CounterStep.Reset();
			round.DamageStep.Reset();
			round.PostDamageStep.Reset();
			return round;
		}

		public event Action<IList<Tactic>, IList<Tactic>> PlayerSelectTacticRequested;

		public event Action RoundCompleted;

		private CombatRound()
		{
			Utility = new TacticUtility(this);
			CounterStep = new CombatCounterStep(this);
			DamageStep = new CombatDamageStep(this);
			PostDamageStep = new CombatPostDamageStep(this);
		}

		/// <summary>
		/// Drops references and event subscribers so a reused instance neither keeps the old combat
		/// reachable nor notifies handlers from its previous use.
		/// </summary>
		protected override void OnRelease()
		{
			base.OnRelease();
			CombatDom = null;
			Combat = null;
			PlayerSelectedTactic = null;
			_AttackerTactic = null;
			_DefenderTactic = null;
			PlayerSelectTacticRequested = null;
			RoundCompleted = null;
		}

		void ICombatRound.RemoveEffect(bool isAttacker, int index)
		{
			Combat.RemoveEffect(isAttacker, index);
		}

		/// <summary>
		/// Damage goes to the live fleet, with change records switched off around the call and
		/// switched back on afterwards.
		/// </summary>
		void ICombatRound.ApplyDamage(bool isAttacker, FleetStrength damageDealt)
		{
			Game.Events.IsSuppressingChangeRecords = true;
			if (isAttacker)
			{
				Plan.AttackingFleet.ApplyDamage(damageDealt);
			}
			else
			{
				Plan.DefendingFleet.ApplyDamage(damageDealt);
			}
			Game.Events.IsSuppressingChangeRecords = false;
		}

		/// <summary>
		/// Rolls change only while the tutorial has not unlocked attacking the player and the
		/// player's house leads the attacking fleet. In that case the attacker gets a fixed 10 in
		/// round 1. In round 3, or whenever the attacker is weaker, the attacker's draw is shifted
		/// up by 25 and the defender draws from Next(17). Every other case uses Next(51).
		/// </summary>
		int ICombatRound.GetBaseRoll(bool isAttacker)
		{
			if (!Game.TutorialStateManager.IsUnlocked(TutorialLock.CanWarOrAttackPC) && Plan.AttackingFleet.FleetLeadingHouse.IsPlayerHouse())
			{
				if (isAttacker)
				{
					if (RoundNumber == 1)
					{
						return 10;
					}

					if (RoundNumber == 3 || Plan.AttackingFleet.ProjectedStrength < Plan.DefendingFleet.ProjectedStrength)
					{
						return Game.Random.Next(26) + 25;
					}
				}
				else
				{
					if (RoundNumber == 3 || Plan.AttackingFleet.ProjectedStrength < Plan.DefendingFleet.ProjectedStrength)
					{
						return Game.Random.Next(17);
					}
				}
			}

			return Game.Random.Next(51);
		}

		void ICombatRound.Do(bool isAttacker, IPostDamageTacticEffect effect)
		{
			effect.Do(isAttacker ? Plan.AttackingPlan : Plan.DefendingPlan);
		}

		FleetStrength ICombatRound.AttackerStartFleetStrength
		{
			get { return Plan.AttackingFleet.ProjectedStrength; }
		}

		FleetStrength ICombatRound.DefenderStartFleetStrength
		{
			get { return Plan.DefendingFleet.ProjectedStrength; }
		}

		IList<ITacticEffect> ICombatRound.AttackerEffectList
		{
			get { return Combat.AttackerEffectList; }
		}

		IList<ITacticEffect> ICombatRound.DefenderEffectList
		{
			get { return Combat.DefenderEffectList; }
		}

		public PooledList<Tactic> GetTacticList(bool isAttacker)
		{
			return GetTacticList(isAttacker ? Plan.AttackingPlan : Plan.DefendingPlan);
		}

		public void SelectPlayerTactic(Tactic tactic)
		{
			PlayerSelectedTactic = tactic;
		}

		public void FinishRound()
		{
			IsPlayerFinishedWithRound = true;
		}

		public Combat Combat { get; private set; }

		public int RoundNumber { get; private set; }

		public CombatCounterStep CounterStep { get; private set; }

		public CombatDamageStep DamageStep { get; private set; }

		public CombatPostDamageStep PostDamageStep { get; private set; }

		public CombatRoundResult Result { get; private set; }

		public Tactic AttackerTactic
		{
			get { return _AttackerTactic; }
		}

		public Tactic DefenderTactic
		{
			get { return _DefenderTactic; }
		}

		internal Game Game
		{
			get { return Combat.Game; }
		}

		internal CombatPlan Plan
		{
			get { return Combat.Plan; }
		}

		/// <summary>
		/// Both tactics are chosen before either is tracked or its effects added, so the defender's
		/// AI scores against combat effects as they stood before this round's picks.
		/// </summary>
		internal void Do()
		{
			SelectTactic(Plan.AttackingPlan);
			SelectTactic(Plan.DefendingPlan);
			Combat.TrackUsed(true, AttackerTactic);
			Combat.AddEffectList(Plan.AttackingPlan, AttackerTactic);
			Combat.TrackUsed(false, DefenderTactic);
			Combat.AddEffectList(Plan.DefendingPlan, DefenderTactic);
			CounterStep.Do();
			DamageStep.Do();
			PostDamageStep.Do();
			if (Log.IsDebugEnabled)
			{
				Log.Debug("AttackingFleetStrength = " + Plan.AttackingFleet.ProjectedStrength + ", DefendingFleetStrength = " + Plan.DefendingFleet.ProjectedStrength);
			}
			// Retreat is checked before destruction, and the attacker before the defender. A round
			// with both a retreat and a destroyed fleet therefore reports the retreat. If no case
			// matches, Result stays Inconclusive as set in Get.
			if (Combat.AttackerEffectList.Contains<ITacticEffect, RetreatTacticEffect>())
			{
				Result = CombatRoundResult.AttackerRetreats;
			}
			else if (Combat.DefenderEffectList.Contains<ITacticEffect, RetreatTacticEffect>())
			{
				Result = CombatRoundResult.DefenderRetreats;
			}
			else if (!(DamageStep.AttackerEndFleetStrength).IsNonZeroRounded)
			{
				Result = CombatRoundResult.AttackerDestroyed;
			}
			else if (!(DamageStep.DefenderEndFleetStrength).IsNonZeroRounded)
			{
				Result = CombatRoundResult.DefenderDestroyed;
			}
			if (Log.IsDebugEnabled)
			{
				Log.Debug("Combat Round Result: " + Result);
			}
			// BlockUntil holds the simulation until FinishRound sets the flag. With no
			// RoundCompleted subscriber, the round ends without waiting.
			if (Combat.IsPlayerInvolved && RoundCompleted != null)
			{
				RoundCompleted();
				Game.BlockUntil(ref IsPlayerFinishedWithRound, "Player is finished with round");
			}
		}

		/// <summary>
		/// For the player's house, the request event is raised and the simulation blocks until
		/// SelectPlayerTactic supplies a pick. Without a subscriber, the AI picks for the player
		/// instead. Both lists return to the pool when the using blocks end.
		/// </summary>
		private void SelectTactic(CombatPlanForSide plan)
		{
			using (PooledList<Tactic> myTactics = GetTacticList(plan))
			{
				using (PooledList<Tactic> enemyTactics = GetTacticList(plan.OpponentPlan))
				{
					if (plan.Fleet.FleetLeadingHouse.IsPlayerHouse())
					{
						if (PlayerSelectTacticRequested != null)
						{
							PlayerSelectTacticRequested(myTactics, enemyTactics);
							Game.BlockUntil(() => PlayerSelectedTactic != null, "Player has selected a tactic");
						}
						if (PlayerSelectedTactic == null)
						{
							PlayerSelectedTactic = SelectTactic(plan.IsAttacker, myTactics, enemyTactics, false);
						}
						SetTactic(plan, PlayerSelectedTactic);
					}
					else
					{
						// An AI side facing the player, while the tutorial still locks attacks on
						// the player, has standard tactics penalised.
						SetTactic(plan, SelectTactic(plan.IsAttacker, myTactics, enemyTactics, plan.OpponentPlan.Fleet.FleetLeadingHouse.IsPlayerHouse() && !Game.TutorialStateManager.IsUnlocked(TutorialLock.CanWarOrAttackPC)));
					}
				}
			}
		}

		private void SetTactic(CombatPlanForSide plan, Tactic tactic)
		{
			if (plan.IsAttacker)
			{
				_AttackerTactic = tactic;
			}
			else
			{
				_DefenderTactic = tactic;
			}
		}


		/// <summary>
		/// Starts from the standard tactics, then adds the tactics known to the house's military
		/// council member and to the fleet commander. maxUsed is 2 when the commander holds that
		/// seat, and AddTactics then runs twice for the same character. An unused tactic is added
		/// on the first pass (count 0) and again on the second (count 1), so it is listed twice.
		/// </summary>
		private PooledList<Tactic> GetTacticList(CombatPlanForSide plan)
		{
			PooledList<Tactic> list = PooledList<Tactic>.Get(16);
			list.AddFromList(CombatDom.RevisedCombatResolution.StandardTacticList);
			if (plan.Fleet.Commander != null)
			{
				int maxUsed = 1;
				Character characterCouncilPosition = ((IHouseDataAccess)plan.Fleet.FleetLeadingHouse).GetCouncilMember(HouseRole.Military);
				if (plan.Fleet.Commander == characterCouncilPosition)
				{
					maxUsed += 1;
				}
				if (characterCouncilPosition != null)
				{
					AddTactics(plan, characterCouncilPosition, list, maxUsed);
				}
				AddTactics(plan, plan.Fleet.Commander, list, maxUsed);
			}
			return list;
		}

		/// <summary>
		/// A defender cannot use tactics carrying OnlyIfAttackerTacticEffect. Copies already in the
		/// list, including standard ones, count toward maxUsed together with uses tracked for this
		/// side.
		/// </summary>
		private void AddTactics(CombatPlanForSide plan, Character character, PooledList<Tactic> list, int maxUsed)
		{
			CharacterCombat characterCombat = character.Get<CharacterCombat>();
			if (characterCombat != null)
			{
				using (PooledList<Tactic> knownTactics = characterCombat.GetKnownTactics())
				{
					for (int i = 0; i < knownTactics.Count; i++)
					{
						bool isUsable = plan.IsAttacker;
						if (!isUsable)
						{
							isUsable = !knownTactics[i].EffectList.Contains<ITacticEffect, OnlyIfAttackerTacticEffect>();
						}
						if (isUsable)
						{
							// Example with maxUsed 2: a tactic used once this combat and already
							// listed once gives timesCounted = 2, so it is not added again.
							int timesCounted = Combat.GetNumTimesUsed(plan.IsAttacker, knownTactics[i]);
							int j = 0;
							while (j < list.Count)
							{
								if (list[j] == knownTactics[i])
								{
									timesCounted++;
								}
								j++;
							}
							if (timesCounted < maxUsed)
							{
								list.Add(knownTactics[i]);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Scores each own tactic as its mean utility across every enemy tactic. With
		/// favourNonStandard, each matchup involving a standard tactic loses 50, which lowers that
		/// tactic's mean by 50.
		/// </summary>
		private Tactic SelectTactic(bool isAttacker, IList<Tactic> tacticList, IList<Tactic> enemyTacticList, bool favourNonStandard)
		{
			using (PooledList<float> values = PooledList<float>.Get(tacticList.Count))
			{
				for (int i = 0; i < tacticList.Count; i++)
				{
					float score = 0f;
					for (int j = 0; j < enemyTacticList.Count; j++)
					{
						float matchupUtility = Utility.GetUtility(isAttacker, tacticList[i], enemyTacticList[j]);
						if (favourNonStandard && CombatDom.RevisedCombatResolution.StandardTacticList.Contains(tacticList[i]))
						{
							matchupUtility -= 50f;
						}
						if (IsLoggingAI && Log.IsDebugEnabled)
						{
							Log.Debug("Utility of playing " + tacticList[i].Name + " when opponent plays " + enemyTacticList[j].Name + ": " + matchupUtility +
									  " (favourNonStandard: " + favourNonStandard + ")");
						}
						score += matchupUtility;
					}
					values.Add(score /= enemyTacticList.Count);
				}
				// values and tacticList are sorted together, and the code then takes the last
				// entry of tacticList as the top pick.
				Sorting.QuickSort<float, Tactic>(values, tacticList);
				if (IsLoggingAI && Log.IsDebugEnabled)
				{
					Log.Debug("Sorted utility values:");
					for (int i = 0; i < tacticList.Count; i++)
					{
						Log.Debug("Tactic: " + tacticList[i].Name + ", utility = " + values[i]);
					}
				}
				// With more than three tactics and NextFloat below 0.35, the runner-up is taken
				// instead, unless it is the tactic named Combat.Tactic.Attack.
				if (tacticList.Count > 3 && Game.Random.NextFloat() < .35f && tacticList[tacticList.Count - 2].Name != "Combat.Tactic.Attack")
				{
					return tacticList[tacticList.Count - 2];
				}
				return tacticList[tacticList.Count - 1];
			}
		}
	}
}
