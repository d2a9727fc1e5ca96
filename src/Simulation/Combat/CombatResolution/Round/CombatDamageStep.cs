/*
 * Resolves the damage phase of one combat round and then triggers post-damage tactic effects.
 * CombatDamageStep.Do reads both sides' start strengths from the round and works out each side's
 * damage roll, per-vessel-type damage and direct damage from the tactic effects in play. It then
 * derives end strengths and hands the damage to the round through ApplyDamage. Results live in
 * private lists exposed through read-only views, and the effect lists are only appended to, so
 * Reset must run between rounds before the next Do. CombatPostDamageStep then passes the
 * post-damage effects of the attacker, then the defender, to the round and records which ones
 * fired.
 */
using System;
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Simulation.Combat.CombatResolution.TacticEffects;
using Telmetra.StarDynasties.Engine.Simulation.Military;

namespace Telmetra.StarDynasties.Engine.Simulation.Combat.CombatResolution.Round
{
	public class CombatDamageStep
	{
		public const int DamageRollRange = 50;
        /// <summary>
        /// The round supplies start strengths, effect lists and base rolls, and receives the
        /// damage; it is set once in the constructor.
        /// </summary>
        private readonly ICombatRound Round;

        /// <summary>
        /// Roll-range effects that changed each side's damage roll in the last Do.
        /// </summary>
        public IList<ITacticEffect> AttackerDamageRollEffectList { get; private set; }
        public IList<ITacticEffect> DefenderDamageRollEffectList { get; private set; }
        public FleetStrength AttackerStartFleetStrength { get; private set; }
        public FleetStrength DefenderStartFleetStrength { get; private set; }
		public FleetStrength AttackerEndFleetStrength { get; private set; }
		public FleetStrength DefenderEndFleetStrength { get; private set; }
		/// <summary>
		/// Indexed by (int)Vessel: entry n holds what the n-th attacking vessel type dealt before
		/// damage-modifying effects, split over the three target classes.
		/// </summary>
		public IList<FleetStrength> BaseAttackerDamageDealtByType { get; private set; }
		public IList<FleetStrength> BaseDefenderDamageDealtByType { get; private set; }
		/// <summary>
		/// Same layout as the base lists, but after ally and enemy damage-modifying effects have
		/// run.
		/// </summary>
		public IList<FleetStrength> AttackerDamageDealtByType { get; private set; }
		public IList<FleetStrength> DefenderDamageDealtByType { get; private set; }
        /// <summary>
        /// One list per attacking vessel type holding the damage modifiers whose Modifier call
        /// returned true for that type.
        /// </summary>
        public IList<IList<ITacticEffect>> AttackerDamageDealtEffectList { get; private set; }
        public IList<IList<ITacticEffect>> DefenderDamageDealtEffectList { get; private set; }
		public IList<ITacticEffect> AttackerDirectDamageDealtEffectList { get; private set; }
		public IList<ITacticEffect> DefenderDirectDamageDealtEffectList { get; private set; }
		public FleetStrength AttackerDirectDamageDealt { get; private set; }
		public FleetStrength DefenderDirectDamageDealt { get; private set; }
		public float BaseAttackerDamageRoll { get { return _BaseAttackerDamageRoll; } }
		public float BaseDefenderDamageRoll { get { return _BaseDefenderDamageRoll; } }
		public float AttackerDamageRoll { get { return _AttackerDamageRoll; } }
		public float DefenderDamageRoll { get { return _DefenderDamageRoll; } }
		public FleetStrength AttackerDamageDealt { get { return _AttackerDamageDealt; } }
		public FleetStrength DefenderDamageDealt { get { return _DefenderDamageDealt; } }

		/// <summary>
		/// Backing lists behind the read-only properties; they are cleared or overwritten in place,
		/// never replaced, so the views built in the constructor keep showing current contents.
		/// </summary>
		private List<ITacticEffect> _AttackerDamageRollEffectList = new List<ITacticEffect>();
		private List<ITacticEffect> _DefenderDamageRollEffectList = new List<ITacticEffect>();
		private List<FleetStrength> _BaseAttackerDamageDealtByType = new List<FleetStrength>();
		private List<FleetStrength> _BaseDefenderDamageDealtByType = new List<FleetStrength>();
		private List<FleetStrength> _AttackerDamageDealtByType = new List<FleetStrength>();
		private List<FleetStrength> _DefenderDamageDealtByType = new List<FleetStrength>();
		private List<List<ITacticEffect>> _AttackerDamageDealtEffectList = new List<List<ITacticEffect>>();
		private List<List<ITacticEffect>> _DefenderDamageDealtEffectList = new List<List<ITacticEffect>>();
		private List<ITacticEffect> _AttackerDirectDamageDealtEffectList = new List<ITacticEffect>();
		private List<ITacticEffect> _DefenderDirectDamageDealtEffectList = new List<ITacticEffect>();
		private float _BaseAttackerDamageRoll;
		private float _BaseDefenderDamageRoll;
		private float _AttackerDamageRoll;
		private float _DefenderDamageRoll;
		private FleetStrength _AttackerDamageDealt;
		private FleetStrength _DefenderDamageDealt;

		internal CombatDamageStep(ICombatRound round)
		{
			Round = round;

			AttackerDamageRollEffectList = _AttackerDamageRollEffectList.AsReadOnly();
			DefenderDamageRollEffectList = _DefenderDamageRollEffectList.AsReadOnly();
			BaseAttackerDamageDealtByType = _BaseAttackerDamageDealtByType.AsReadOnly();
			BaseDefenderDamageDealtByType = _BaseDefenderDamageDealtByType.AsReadOnly();
			AttackerDamageDealtByType = _AttackerDamageDealtByType.AsReadOnly();
			DefenderDamageDealtByType = _DefenderDamageDealtByType.AsReadOnly();
			AttackerDirectDamageDealtEffectList = _AttackerDirectDamageDealtEffectList.AsReadOnly();
			DefenderDirectDamageDealtEffectList = _DefenderDirectDamageDealtEffectList.AsReadOnly();

			// One slot per vessel type, so CalculateDamage and Reset can index by (int)Vessel
			// without growing the lists.
			for (int i = 0; i < MilitaryDom.NumVesselType; ++i)
			{
				_BaseAttackerDamageDealtByType.Add(FleetStrength.Zero);
				_BaseDefenderDamageDealtByType.Add(FleetStrength.Zero);
				_AttackerDamageDealtByType.Add(FleetStrength.Zero);
				_DefenderDamageDealtByType.Add(FleetStrength.Zero);
				_AttackerDamageDealtEffectList.Add(new List<ITacticEffect>());
				_DefenderDamageDealtEffectList.Add(new List<ITacticEffect>());
			}

			{
				// Wraps each inner list and then the outer list, so callers can neither add slots
				// nor change the effects recorded for a type.
				var tmpList = new List<IList<ITacticEffect>>();
				for (int i = 0; i < _AttackerDamageDealtEffectList.Count; ++i)
					tmpList.Add(_AttackerDamageDealtEffectList[i].AsReadOnly());
				AttackerDamageDealtEffectList = tmpList.AsReadOnly();
			}

			{
				var tmpList = new List<IList<ITacticEffect>>();
				for (int i = 0; i < _DefenderDamageDealtEffectList.Count; ++i)
					tmpList.Add(_DefenderDamageDealtEffectList[i].AsReadOnly());
				DefenderDamageDealtEffectList = tmpList.AsReadOnly();
			}
		}

		/// <summary>
		/// Zeroes rolls and totals and empties every effect list. A side holding a
		/// DealNoDamageTacticEffect leaves its roll and dealt total untouched in Do, so those keep
		/// the zeros set here.
		/// </summary>
		internal void Reset()
		{
			_BaseAttackerDamageRoll = 0;
			_BaseDefenderDamageRoll = 0;
			_AttackerDamageRoll = 0;
			_DefenderDamageRoll = 0;
			_AttackerDamageRollEffectList.Clear();
			_DefenderDamageRollEffectList.Clear();
			_AttackerDirectDamageDealtEffectList.Clear();
			_DefenderDirectDamageDealtEffectList.Clear();

			AttackerStartFleetStrength = FleetStrength.Zero;
			DefenderStartFleetStrength = FleetStrength.Zero;
			_AttackerDamageDealt = FleetStrength.Zero;
			_DefenderDamageDealt = FleetStrength.Zero;
			AttackerEndFleetStrength = FleetStrength.Zero;
			DefenderEndFleetStrength = FleetStrength.Zero;
			AttackerDirectDamageDealt = FleetStrength.Zero;
			DefenderDirectDamageDealt = FleetStrength.Zero;

			for (int i = 0; i < MilitaryDom.NumVesselType; ++i)
			{
				_BaseAttackerDamageDealtByType[i] = FleetStrength.Zero;
				_BaseDefenderDamageDealtByType[i] = FleetStrength.Zero;
				_AttackerDamageDealtByType[i] = FleetStrength.Zero;
				_DefenderDamageDealtByType[i] = FleetStrength.Zero;
				_AttackerDamageDealtEffectList[i].Clear();
				_DefenderDamageDealtEffectList[i].Clear();
			}
		}

		/// <summary>
		/// Runs the damage phase in a fixed order: start strengths, regular damage for each side,
		/// direct damage, end strengths, then ApplyDamage.
		/// </summary>
		internal void Do()
		{
			AttackerStartFleetStrength = Round.AttackerStartFleetStrength;
			DefenderStartFleetStrength = Round.DefenderStartFleetStrength;

			CalculateDamage(Round, true, ref _BaseAttackerDamageRoll, ref _AttackerDamageRoll,
				_AttackerDamageRollEffectList, _BaseAttackerDamageDealtByType, _AttackerDamageDealtByType,
				_AttackerDamageDealtEffectList, ref _AttackerDamageDealt);
			CalculateDamage(Round, false, ref _BaseDefenderDamageRoll, ref _DefenderDamageRoll,
				_DefenderDamageRollEffectList, _BaseDefenderDamageDealtByType, _DefenderDamageDealtByType,
				_DefenderDamageDealtEffectList, ref _DefenderDamageDealt);
			// Each call is given the opposing side's start strength, while the effects come from
			// the dealing side's list. The result is a fraction of the opposing strength.
			AttackerDirectDamageDealt = CalculateDirectDamage(Round.DefenderStartFleetStrength, Round.AttackerEffectList, _AttackerDirectDamageDealtEffectList);
			DefenderDirectDamageDealt = CalculateDirectDamage(Round.AttackerStartFleetStrength, Round.DefenderEffectList, _DefenderDirectDamageDealtEffectList);

			// Direct damage adds onto the dealing side's dealt total, so end strengths and
			// ApplyDamage include it. This must run after both CalculateDamage calls, because they
			// reset sumDmg to zero.
			_AttackerDamageDealt += AttackerDirectDamageDealt;
			_DefenderDamageDealt += DefenderDirectDamageDealt;

			// Each side's end strength is its own start strength minus the total the other side
			// dealt, direct damage included.
			AttackerEndFleetStrength = (AttackerStartFleetStrength - _DefenderDamageDealt).ToReal();
			DefenderEndFleetStrength = (DefenderStartFleetStrength - _AttackerDamageDealt).ToReal();

			// The side flag names who receives the damage, matching the end strengths above: the
			// attacker takes the defender's total and the defender takes the attacker's.
			Round.ApplyDamage(true, _DefenderDamageDealt);
			Round.ApplyDamage(false, _AttackerDamageDealt);
		}

		/// <summary>
		/// Fills one side's roll, per-type damage and effect lists. isAttacker chooses which round
		/// effect list counts as ally and which start strength is its own or the opponent's.
		/// rollEffectList and the per-type effect lists are only added to, so they must be empty
		/// beforehand.
		/// </summary>
		internal static void CalculateDamage(ICombatRound round, bool isAttacker, ref float baseRoll, ref float roll,
			IList<ITacticEffect> rollEffectList, IList<FleetStrength> baseDmg, IList<FleetStrength> dmg,
			IList<List<ITacticEffect>> dmgEffectList, ref FleetStrength sumDmg)
		{
			IList<ITacticEffect> allyEffectList;
			IList<ITacticEffect> enemyEffectList;
			FleetStrength fleetStrength;
			FleetStrength oppFleetStrength;

			if (isAttacker)
			{
				allyEffectList = round.AttackerEffectList;
				enemyEffectList = round.DefenderEffectList;
				fleetStrength = round.AttackerStartFleetStrength;
				oppFleetStrength = round.DefenderStartFleetStrength;
			}
			else
			{
				allyEffectList = round.DefenderEffectList;
				enemyEffectList = round.AttackerEffectList;
				fleetStrength = round.DefenderStartFleetStrength;
				oppFleetStrength = round.AttackerStartFleetStrength;
			}

			// When the side holds such an effect nothing is written: the rolls, per-type damage
			// and sumDmg keep whatever values they already had.
			if (!MemoryHelper.Contains<ITacticEffect, DealNoDamageTacticEffect>(allyEffectList)) // Does this side deal no damage?
			{
				CalculateRoll(round, isAttacker, ref baseRoll, ref roll, allyEffectList, enemyEffectList, rollEffectList);

				sumDmg = FleetStrength.Zero;

				for (Vessel type = 0; (int)type < MilitaryDom.NumVesselType; ++type)
				{
					// The base value is stored before any modifier runs, so every modifier
					// receives the unmodified figure while changing the running damage through
					// ref.
					FleetStrength damage = baseDmg[(int)type] = CalculateBaseDamageDealt(fleetStrength, oppFleetStrength, roll, type);

					for (int i = 0; i < allyEffectList.Count; ++i)
					{
						IDamageModifyingTacticEffect effect = allyEffectList[i] as IDamageModifyingTacticEffect;

						// Ally effects are called with true and enemy effects with false. Only
						// effects whose Modifier returns true are recorded, and one effect can be
						// recorded under several types.
						if (effect != null && effect.Modifier(true, type, baseDmg[(int)type], ref damage))
						{
							dmgEffectList[(int)type].Add(effect);
						}
					}

					for (int i = 0; i < enemyEffectList.Count; ++i)
					{
						IDamageModifyingTacticEffect effect = enemyEffectList[i] as IDamageModifyingTacticEffect;

						if (effect != null && effect.Modifier(false, type, baseDmg[(int)type], ref damage))
						{
							dmgEffectList[(int)type].Add(effect);
						}
					}

					dmg[(int)type] = damage;
					sumDmg += damage;
				}

				// The rounding-up check is given the opponent's fleet strength, since that fleet
				// takes the damage.
				sumDmg = GetRoundedUpDamageToAvoidTinyRemainingFleet(oppFleetStrength, sumDmg);
			}
		}

		/// <summary>
		/// Turns the round's percent base roll into a fraction, then adds baseRoll times
		/// PercentToFraction for each roll-range effect on either side. Adjustments add rather than
		/// compound: a base of 40 gives 0.4, and effects of 0.25 and -0.1 give 0.4 + 0.1 - 0.04 =
		/// 0.46.
		/// </summary>
		private static void CalculateRoll(ICombatRound round, bool isAttacker, ref float baseRoll,
			ref float roll, IList<ITacticEffect> allyEffectList, IList<ITacticEffect> enemyEffectList,
			IList<ITacticEffect> relevantEffectList)
		{
			roll = baseRoll = round.GetBaseRoll(isAttacker) / 100.0f;

			for (int i = 0; i < allyEffectList.Count; ++i)
			{
				RollRangeTacticEffect effect = allyEffectList[i] as RollRangeTacticEffect;

				if (effect != null)
				{
					roll += baseRoll * effect.PercentToFraction;
					relevantEffectList.Add(effect);
				}
			}

			// Enemy effects are added with the same sign as ally ones, so each effect's own value
			// decides whether it raises or lowers the roll.
			for (int i = 0; i < enemyEffectList.Count; ++i)
			{
				RollRangeTacticEffect effect = enemyEffectList[i] as RollRangeTacticEffect;

				if (effect != null)
				{
					roll += baseRoll * effect.PercentToFraction;
					relevantEffectList.Add(effect);
				}
			}
		}

		/// <summary>
		/// Damage one attacking type deals, spread over the three target classes. For each class it
		/// is the attacker's count of that type times the roll, the type-on-type multiplier and the
		/// opponent's ratio for that class, or zero if the opponent has none of it. With 10
		/// bombers, a roll of 0.5, multiplier 2.0 and RatioF 0.25, f is 2.5.
		/// </summary>
		private static FleetStrength CalculateBaseDamageDealt(FleetStrength fleetStrength, FleetStrength oppFleetStrength, float damageRoll, Vessel attackingType)
		{
			float b = (oppFleetStrength.B == 0)  ? 0 : fleetStrength[attackingType] * damageRoll * TypeOnTypeDamageMultiplier[(int)attackingType, (int)Vessel.Bomber] * oppFleetStrength.RatioB;
			float i = (oppFleetStrength.I == 0)  ? 0 : fleetStrength[attackingType] * damageRoll * TypeOnTypeDamageMultiplier[(int)attackingType, (int)Vessel.Interceptor] * oppFleetStrength.RatioI;
			float f = (oppFleetStrength.F == 0)  ? 0 : fleetStrength[attackingType] * damageRoll * TypeOnTypeDamageMultiplier[(int)attackingType, (int)Vessel.Frigate] * oppFleetStrength.RatioF;

			return new FleetStrength(b, i, f);
		}

		/// <summary>
		/// If every class of the damaged fleet would be left under half a vessel, each class's
		/// damage is raised to at least that class's full strength, so the fleet is wiped out
		/// rather than left as fractions. Strength (3, 0, 1) hit for (2.7, 0, 0.6) leaves (0.3, 0,
		/// 0.4), so the damage becomes (3, 0, 1). If any class keeps 0.5 or more, the damage is
		/// returned unchanged.
		/// </summary>
		private static FleetStrength GetRoundedUpDamageToAvoidTinyRemainingFleet(FleetStrength fleetStrength, FleetStrength damage)
		{
			var remainingFleet = fleetStrength - damage;

			const float MinVesselCount = 0.5f;
			if (remainingFleet.B < MinVesselCount && remainingFleet.I < MinVesselCount && remainingFleet.F < MinVesselCount)
				damage = new FleetStrength(
					Math.Max(damage.B, fleetStrength.B),
					Math.Max(damage.I, fleetStrength.I),
					Math.Max(damage.F, fleetStrength.F));
			return damage;
		}

		/// <summary>
		/// Sums a share of the opposing start strength for each direct-damage effect of the dealing
		/// side, recording each one. Math.Abs makes every share positive, so effects of 0.1 and
		/// -0.2 together take 0.3 of the opposing fleet. The total is not capped at the opposing
		/// strength.
		/// </summary>
		private FleetStrength CalculateDirectDamage(FleetStrength oppFleetStrength, IList<ITacticEffect> allyEffectList, IList<ITacticEffect> triggeredEffectList)
		{
			FleetStrength totalDirectedDamage = FleetStrength.Zero;

			for (int i = 0; i < allyEffectList.Count; ++i)
			{
				DirectDamageTacticEffect effect = allyEffectList[i] as DirectDamageTacticEffect;

				if (effect != null)
				{
					totalDirectedDamage += oppFleetStrength * Math.Abs(effect.PercentToFraction);
					triggeredEffectList.Add(effect);
				}
			}

			return totalDirectedDamage;
		}

		/// <summary>
		/// Filled once by the static constructor and only read afterwards.
		/// </summary>
		private static float[,] TypeOnTypeDamageMultiplier;

		static CombatDamageStep()
		{
			// The first index is the attacking type and the second is the target type. Bomber,
			// interceptor and frigate each deal double damage to one class and half to another.
			TypeOnTypeDamageMultiplier = new float[MilitaryDom.NumVesselType, MilitaryDom.NumVesselType];

			// The classes form a cycle: bombers beat frigates, frigates beat interceptors and
			// interceptors beat bombers. Each class is weak against the one that beats it and even
			// against its own kind.
			TypeOnTypeDamageMultiplier[(int)Vessel.Bomber, (int)Vessel.Bomber] = 1.0f;
			TypeOnTypeDamageMultiplier[(int)Vessel.Bomber, (int)Vessel.Interceptor] = 0.5f;
			TypeOnTypeDamageMultiplier[(int)Vessel.Bomber, (int)Vessel.Frigate] = 2.0f;

			TypeOnTypeDamageMultiplier[(int)Vessel.Interceptor, (int)Vessel.Bomber] = 2.0f;
			TypeOnTypeDamageMultiplier[(int)Vessel.Interceptor, (int)Vessel.Interceptor] = 1.0f;
			TypeOnTypeDamageMultiplier[(int)Vessel.Interceptor, (int)Vessel.Frigate] = 0.5f;

			TypeOnTypeDamageMultiplier[(int)Vessel.Frigate, (int)Vessel.Bomber] = 0.5f;
			TypeOnTypeDamageMultiplier[(int)Vessel.Frigate, (int)Vessel.Interceptor] = 2.0f;
			TypeOnTypeDamageMultiplier[(int)Vessel.Frigate, (int)Vessel.Frigate] = 1.0f;
		}
	}

	/// <summary>
	/// Records triggered post-damage effects per side in lists that Do only appends to, so Reset
	/// must empty them between rounds.
	/// </summary>
	public class CombatPostDamageStep
	{
        private readonly ICombatRound Round;
		public IList<ITacticEffect> AttackerEffectList { get; private set; }
		public IList<ITacticEffect> DefenderEffectList { get; private set; }

		private List<ITacticEffect> _AttackerEffectList = new List<ITacticEffect>();
		private List<ITacticEffect> _DefenderEffectList = new List<ITacticEffect>();

		internal CombatPostDamageStep(ICombatRound round)
		{
			if (round == null) throw new ArgumentNullException("game");
			Round = round;

			AttackerEffectList = _AttackerEffectList.AsReadOnly();
			DefenderEffectList = _DefenderEffectList.AsReadOnly();
		}

		internal void Reset()
		{
			_AttackerEffectList.Clear();
			_DefenderEffectList.Clear();
		}

		internal void Do()
		{
			Do(true, Round.AttackerEffectList, _AttackerEffectList);
			Do(false, Round.DefenderEffectList, _DefenderEffectList);
		}

		/// <summary>
		/// Effects fire in list order, each passed to Round.Do with the owning side's flag before
		/// it is recorded.
		/// </summary>
		private void Do(bool isAttacker, IList<ITacticEffect> allyEffectList, IList<ITacticEffect> triggeredEffectList)
		{
			for (int i = 0; i < allyEffectList.Count; ++i)
			{
				IPostDamageTacticEffect effect = allyEffectList[i] as IPostDamageTacticEffect;

				if (effect != null)
				{
					Round.Do(isAttacker, effect);
					triggeredEffectList.Add(effect);
				}
			}
		}	
	}
}
