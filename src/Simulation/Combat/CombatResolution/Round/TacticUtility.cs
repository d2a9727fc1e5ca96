/*
 * Estimates how well a tactic does against one enemy tactic by replaying the round's counter,
 * damage and post-damage steps on scratch state. TacticUtility implements ICombatRound itself, so
 * the same step classes run against its private effect lists, fixed rolls and computed end
 * strengths instead of the live fleets. GetUtility sets both tactics, runs Simulate over a grid of
 * attacker and defender rolls and averages the scores. TacticUtilityForSide gives a side-relative
 * view of that shared state for effect utilities to read, and its tactics and end strengths hold
 * values only during a GetUtility call.
 */
using System;
using System.Collections.Generic;
using log4net;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Simulation.Combat.CombatResolution.TacticEffects;
using Telmetra.StarDynasties.Engine.Simulation.Military;

namespace Telmetra.StarDynasties.Engine.Simulation.Combat.CombatResolution.Round
{
	/// <summary>
	/// Mirrors TacticUtility's attacker and defender properties so callers can ask for their own
	/// side and the enemy's without branching on side. It keeps no state of its own beyond the side
	/// flag.
	/// </summary>
	internal class TacticUtilityForSide
	{
		private readonly TacticUtility Utility;

		public bool IsAttacker { get; private set; }

		public Tactic Tactic
		{
			get { return IsAttacker ? Utility.AttackerTactic : Utility.DefenderTactic; }
		}

		public Tactic EnemyTactic
		{
			get { return IsAttacker ? Utility.DefenderTactic : Utility.AttackerTactic; }
		}

		public FleetStrength StartFleetStrength
		{
			get { return IsAttacker ? Utility.AttackerStartFleetStrength : Utility.DefenderStartFleetStrength; }
		}

		public FleetStrength EnemyStartFleetStrength
		{
			get { return IsAttacker ? Utility.DefenderStartFleetStrength : Utility.AttackerStartFleetStrength; }
		}

		public FleetStrength EndFleetStrength
		{
			get { return IsAttacker ? Utility.AttackerEndFleetStrength : Utility.DefenderEndFleetStrength; }
		}

		public FleetStrength EnemyEndFleetStrength
		{
			get { return IsAttacker ? Utility.DefenderEndFleetStrength : Utility.AttackerEndFleetStrength; }
		}

		public IList<ITacticEffect> EffectList
		{
			get { return IsAttacker ? Utility.AttackerEffectList : Utility.DefenderEffectList; }
		}

		public IList<ITacticEffect> EnemyEffectList
		{
			get { return IsAttacker ? Utility.DefenderEffectList : Utility.AttackerEffectList; }
		}

		public TacticUtilityForSide(TacticUtility utility, bool isAttacker)
		{
			IsAttacker = isAttacker;
			if (utility == null)
			{
				throw new ArgumentNullException("utility");
			}
			Utility = utility;
		}
	}

	/// <summary>
	/// Not thread-safe
	/// </summary>
	internal class TacticUtility : ICombatRound
	{
		private const int RollSamples = 3;

		private static ILog Log = LogManager.GetLogger(typeof(TacticUtility));

		private static readonly bool IsTraceDebugLogging = false;

		private readonly CombatRound Round;

		private readonly TacticUtilityForSide AttackerUtility;

		private readonly TacticUtilityForSide DefenderUtility;

		private readonly CombatCounterStep CounterStep;

		private readonly CombatDamageStep DamageStep;

		private readonly CombatPostDamageStep PostDamageStep;

		/// <summary>
		/// Scratch effect lists that each Simulate fills and clears. Steps remove entries from
		/// these through RemoveEffect, so the combat's real lists are untouched.
		/// </summary>
		private readonly List<ITacticEffect> _AttackerEffectList = new List<ITacticEffect>();

		private readonly List<ITacticEffect> _DefenderEffectList = new List<ITacticEffect>();

		private int NextAttackerRoll;

		private int NextDefenderRoll;

		private float SumUtility;

		public TacticUtility(CombatRound round)
		{
			if (round == null)
			{
				throw new ArgumentNullException("round");
			}
			Round = round;
			AttackerEffectList = _AttackerEffectList.AsReadOnly();
			DefenderEffectList = _DefenderEffectList.AsReadOnly();
			AttackerUtility = new TacticUtilityForSide(this, true);
			DefenderUtility = new TacticUtilityForSide(this, false);
			CounterStep = new CombatCounterStep(this);
			DamageStep = new CombatDamageStep(this);
			PostDamageStep = new CombatPostDamageStep(this);
		}

		void ICombatRound.RemoveEffect(bool isAttacker, int index)
		{
			if (isAttacker)
			{
				_AttackerEffectList.RemoveAt(index);
			}
			else
			{
				_DefenderEffectList.RemoveAt(index);
			}
		}

		/// <summary>
		/// Damage only sets the computed end strength, and the projected fleet strength used as the
		/// start is not touched here.
		/// </summary>
		void ICombatRound.ApplyDamage(bool isAttacker, FleetStrength damageDealt)
		{
			if (isAttacker)
			{
				AttackerEndFleetStrength = AttackerStartFleetStrength - damageDealt;
			}
			else
			{
				DefenderEndFleetStrength = DefenderStartFleetStrength - damageDealt;
			}
		}

		int ICombatRound.GetBaseRoll(bool isAttacker)
		{
			if (isAttacker)
			{
				return NextAttackerRoll;
			}

			return NextDefenderRoll;
		}

		/// <summary>
		/// Post-damage effects are not carried out during simulation, so they cannot change the
		/// plans.
		/// </summary>
		void ICombatRound.Do(bool isAttacker, IPostDamageTacticEffect effect)
		{
		}

		FleetStrength ICombatRound.AttackerStartFleetStrength
		{
			get { return AttackerStartFleetStrength; }
		}

		FleetStrength ICombatRound.DefenderStartFleetStrength
		{
			get { return DefenderStartFleetStrength; }
		}

		public IList<ITacticEffect> AttackerEffectList { get; private set; }

		public IList<ITacticEffect> DefenderEffectList { get; private set; }

		public FleetStrength AttackerStartFleetStrength
		{
			get { return Round.Plan.AttackingFleet.ProjectedStrength; }
		}

		public FleetStrength DefenderStartFleetStrength
		{
			get { return Round.Plan.DefendingFleet.ProjectedStrength; }
		}

		public bool IsAttacker { get; private set; }

		public Tactic AttackerTactic { get; private set; }

		public Tactic DefenderTactic { get; private set; }

		public FleetStrength AttackerEndFleetStrength { get; private set; }

		public FleetStrength DefenderEndFleetStrength { get; private set; }

		/// <summary>
		/// Samples three rolls per side, at i / (RollSamples + 1) of DamageRollRange for i = 1..3,
		/// and runs every attacker/defender pair. That gives 9 simulations whose utilities are
		/// averaged. For a range of 40 the rolls are 10, 20 and 30. The tactics are cleared
		/// afterwards.
		/// </summary>
		public float GetUtility(bool isAttacker, Tactic tactic, Tactic enemyTactic)
		{
			IsAttacker = isAttacker;
			AttackerTactic = IsAttacker ? tactic : enemyTactic;
			DefenderTactic = IsAttacker ? enemyTactic : tactic;
			SumUtility = 0;
			for (int i = 1; i <= RollSamples; i++)
			{
				NextAttackerRoll = (int)Math.Round(i * CombatDamageStep.DamageRollRange / (float)(RollSamples + 1));
				for (int j = 1; j <= RollSamples; j++)
				{
					NextDefenderRoll = (int)Math.Round(j * CombatDamageStep.DamageRollRange / (float)(RollSamples + 1));
					Simulate();
				}
			}
			float val = SumUtility / (RollSamples * RollSamples);
			AttackerTactic = null;
			DefenderTactic = null;
			return val;
		}

		/// <summary>
		/// End strengths begin equal to start strengths, so a side that takes no damage keeps its
		/// full strength. Effects from earlier rounds are added first, then each tactic's own.
		/// Steps are reset before every run so that no state carries over between samples.
		/// </summary>
		private void Simulate()
		{
			AttackerEndFleetStrength = AttackerStartFleetStrength;
			DefenderEndFleetStrength = DefenderStartFleetStrength;
			_AttackerEffectList.AddFromList(Round.Combat.AttackerEffectList);
			_DefenderEffectList.AddFromList(Round.Combat.DefenderEffectList);
			_AttackerEffectList.AddFromList(AttackerTactic.EffectList);
			_DefenderEffectList.AddFromList(DefenderTactic.EffectList);
			CounterStep.Reset();
			DamageStep.Reset();
			PostDamageStep.Reset();
			CounterStep.Do();
			DamageStep.Do();
			PostDamageStep.Do();
			// Utility is scored for the side that asked, as recorded in IsAttacker by GetUtility.
			SumUtility += CalculateUtility(IsAttacker ? AttackerUtility : DefenderUtility);
			_AttackerEffectList.Clear();
			_DefenderEffectList.Clear();
		}

		/// <summary>
		/// Adds the difference in total end strength, then 10 if ahead or minus 10 otherwise,
		/// including a tie. It then adds each ITacticEffectUtility score from both effect lists,
		/// with enemy effects asked using false and the enemy's view. For example, ending at 30
		/// against 20 gives 10 + 10 = 20 before effects.
		/// </summary>
		private float CalculateUtility(TacticUtilityForSide side)
		{
			float val = 0;
			var sideDelta = side.EndFleetStrength.Total;
			var otherDelta = side.EnemyEndFleetStrength.Total;
			if (IsTraceDebugLogging && Log.IsDebugEnabled)
			{
				Log.Debug("Calculating utility for " + (side.IsAttacker ? "attacker" : "defender") +
						  " [" + side.EndFleetStrength + " (" + sideDelta + ") vs (" + otherDelta + ") " + side.EnemyEndFleetStrength +
						  "] [" + side.Tactic.Name + " vs " + side.EnemyTactic.Name + "]");
			}
			val += sideDelta - otherDelta;
			if (IsTraceDebugLogging && Log.IsDebugEnabled)
			{
				Log.Debug("From fleet delta: " + val);
			}
			if (val > 0)
			{
				val += 10;
				if (IsTraceDebugLogging && Log.IsDebugEnabled)
				{
					Log.Debug("From being ahead: " + 10);
				}
			}
			else
			{
				val -= 10;
				if (IsTraceDebugLogging && Log.IsDebugEnabled)
				{
					Log.Debug("From being behind: " + (-10));
				}
			}
			for (int i = 0; i < side.EffectList.Count; i++)
			{
				var effectUtility = side.EffectList[i] as ITacticEffectUtility;
				if (effectUtility != null)
				{
					float util = effectUtility.GetUtility(true, side);
					if (IsTraceDebugLogging && Log.IsDebugEnabled)
					{
						Log.Debug("From {" + effectUtility + "}: " + util);
					}
					val += util;
				}
			}
			for (int i = 0; i < side.EnemyEffectList.Count; i++)
			{
				var enemyEffectUtility = side.EnemyEffectList[i] as ITacticEffectUtility;
				if (enemyEffectUtility != null)
				{
					float util = enemyEffectUtility.GetUtility(false, GetOtherSide(side));
					if (IsTraceDebugLogging && Log.IsDebugEnabled)
					{
						Log.Debug("From enemy {" + enemyEffectUtility + "}: " + util);
					}
					val += util;
				}
			}
			if (IsTraceDebugLogging && Log.IsDebugEnabled)
			{
				Log.Debug("Total: " + val);
			}
			return val;
		}

		/// <summary>
		/// Side views are compared by reference, and anything other than the attacker view maps to
		/// the attacker.
		/// </summary>
		private TacticUtilityForSide GetOtherSide(TacticUtilityForSide side)
		{
			if (side == AttackerUtility)
			{
				return DefenderUtility;
			}
			return AttackerUtility;
		}
	}
}
