/*
 * For each counter effect one side holds, removes every effect of the other side whose type equals
 * the counter's countered type, and records those removed effects. It then removes the counter
 * itself from the round. Attacker counters run first, so they can strip a defender counter whose
 * own type matches before that counter acts. The removed lists only grow until Reset clears them.
 */
using System;
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Simulation.Combat.CombatResolution.TacticEffects;

namespace Telmetra.StarDynasties.Engine.Simulation.Combat.CombatResolution.Round
{
	public class CombatCounterStep
	{
		private readonly ICombatRound Round;

		/// <summary>
		/// Read-only view of attacker effects removed by defender counters; it wraps the private
		/// list, so later additions show through.
		/// </summary>
		public IList<ITacticEffect> AttackerRemovedEffectList { get; private set; }

		public IList<ITacticEffect> DefenderRemovedEffectList { get; private set; }

		private List<ITacticEffect> _AttackerRemovedEffectList = new List<ITacticEffect>();

		private List<ITacticEffect> _DefenderRemovedEffectList = new List<ITacticEffect>();

		internal CombatCounterStep(ICombatRound round)
		{
			if (round == null)
			{
				throw new ArgumentNullException("round");
			}

			this.Round = round;

			this.AttackerRemovedEffectList = this._AttackerRemovedEffectList.AsReadOnly();
			this.DefenderRemovedEffectList = this._DefenderRemovedEffectList.AsReadOnly();

		}

		internal void Reset()
		{
			// Cleared in place rather than replaced, so the read-only views built in the
			// constructor stay attached.
			this._AttackerRemovedEffectList.Clear();
			this._DefenderRemovedEffectList.Clear();
		}

		internal void Do()
		{
			// Attacker counters strip defender effects, which go to the defender's removed list.
			Do(true, this.Round.AttackerEffectList, this.Round.DefenderEffectList,
			   this._DefenderRemovedEffectList);

			Do(false, this.Round.DefenderEffectList, this.Round.AttackerEffectList,
			   this._AttackerRemovedEffectList);
		}


		private void Do(bool isAttacker, IList<ITacticEffect> allyEffectList, IList<ITacticEffect> enemyEffectList,
			IList<ITacticEffect> removedEffectList)
		{
			for(int index = 0; index < allyEffectList.Count; ++index)
			{
				// Effects that are not counters are skipped.
				CounterTacticEffect counterEffect = allyEffectList[index] as CounterTacticEffect;
				if (counterEffect != null)
				{
					for(int enemyIndex = 0; enemyIndex < enemyEffectList.Count; ++enemyIndex)
					{
						if (enemyEffectList[enemyIndex].EffectType == counterEffect.CounteredType)
						{
							removedEffectList.Add(enemyEffectList[enemyIndex]);
							// The opposite side's effect is removed from the round, and the index
							// steps back so the effect that moves into this slot is still checked.
							Round.RemoveEffect(!isAttacker, enemyIndex);
							--enemyIndex;
						}
					}
					// The counter is removed after use, so the index steps back to check the
					// effect now in this slot.
					this.Round.RemoveEffect(isAttacker, index);
					--index;
				}
			}


		}
	}
}
