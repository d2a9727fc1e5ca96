/*
 * Gives back part of the fleet strength each participating house lost in a finished combat.
 * Do(Combat) handles the attacking plan first and then the defending plan, each with its own
 * side's tactic effect list. For one side, the recovery-rate tactic effects are summed once into a
 * modifier. Then, for each house with a living commander, the house's strength when it joined the
 * fleet is compared with its current strength, and the lost amount times a clamped rate is added
 * back. For player houses whose gain does not round to zero, the change is wrapped in a reported
 * event update.
 */
using Telmetra.StarDynasties.Engine.Simulation.Combat.Logic;
using Telmetra.StarDynasties.Engine.Simulation.Military;
using Telmetra.StarDynasties.Engine.Simulation.Military.Components;
using System;
using System.Collections.Generic;

namespace Telmetra.StarDynasties.Engine.Simulation.Combat.CombatResolution
{
	internal class PostCombatRecovery
	{
		private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(PostCombatRecovery));

		private readonly Game Game;

		public PostCombatRecovery(Game game)
		{
			if (game == null)
				throw new ArgumentNullException("game");
			this.Game = game;
		}

		public void Do(Combat combat)
		{
			Do(combat.Plan.AttackingPlan, combat.AttackerEffectList);
			Do(combat.Plan.DefendingPlan, combat.DefenderEffectList);
		}

		private void Do(CombatPlanForSide plan, IList<ITacticEffect> effectList)
		{
			// The modifier is computed once per side and shared by every house on that side.
			float recoveryRateModifier = GetRecoveryRateModifier(effectList);
			for (int i = 0; i < plan.Fleet.ParticipantHouseList.Count; i++)
			{
				House house = plan.Fleet.ParticipantHouseList[i];
				Character commander = plan.Fleet.GetCommander(house);
				// Houses without a living commander, or without the military components, recover
				// nothing.
				if (commander != null && commander.IsAlive())
				{
					CharacterMilitary characterM = commander.Get<CharacterMilitary>();
					if (characterM != null)
					{
						HouseMilitary m = house.Get<HouseMilitary>();
						if (m != null)
						{
							FleetStrength fsPre = plan.Fleet.GetStrengthOnAdd(house);
							FleetStrength fsPost = m.Strength;
							// Recovery is applied only when no strength component has grown since
							// the house was added; if any component is higher, the house is
							// skipped, so the damage below never has a negative component.
							if (fsPost.B <= fsPre.B && fsPost.I <= fsPre.I && fsPost.F <= fsPre.F)
							{
								FleetStrength fsCombatDamage = fsPre - fsPost;
								// Only damage that compares greater than zero leads to recovery.
								if (fsCombatDamage > FleetStrength.Zero)
								{
									float recoveryRateFromCommander = characterM.GetRecoveryFractionFromCommand();
									// The commander's own fraction must already lie in 0..1 and
									// throws otherwise, while the tactic modifier added next may
									// push the sum out of range and is clamped instead.
									if (recoveryRateFromCommander < 0f || recoveryRateFromCommander > 1f)
										throw new InvalidOperationException(commander + "'s recovery percentage from command is outside of the range 0..100% (" + (recoveryRateFromCommander * 100f) + ")");
									// For example, commander 0.3 with modifier -0.5 gives -0.2,
									// clamped to 0, so nothing is recovered; commander 0.8 with
									// modifier 0.4 gives 1.2, clamped to 1, so all damage is
									// restored.
									float recoveryRate = Math.Max(0f, Math.Min(1f, recoveryRateFromCommander + recoveryRateModifier));
									FleetStrength gains = fsCombatDamage * recoveryRate;
									// Only player houses whose rounded gain is nonzero get an
									// event; every other case still applies the gain, even one
									// that rounds to zero.
									if (house.IsPlayerHouse() && gains.Rounded() != FleetStrength.Zero)
									{
										EventUpdate events = Game.Events.OpenUpdate("Combat.RecoveryUpdate", Engine.Evaluator.ContextWhileOpen.Normal, Engine.Evaluator.StoryAbstraction.TightDependent);
										events.SetLocation(plan.Fleet.Location);
										events.AddRelatedCharacter(commander, "Commander");
										events.AddRelatedCharacter(Game.PlayerCharacter, Engine.Evaluator.MinimumImportance.PlayerOnly);
										events.SetParameter("Damage", fsCombatDamage);
										events.SetParameter("Recovered", gains);
										// A nonzero modifier is reported as a percentage, so 0.15
										// becomes 15, and the description is rebuilt with the
										// tactic line ahead of the default text.
										if (recoveryRateModifier != 0f)
										{
											events.SetParameter("TacticModifier", recoveryRateModifier * 100f);
											events.ClearDescription();
											events.AddDescription("TacticModifier");
											events.AddDefaultDescription();
										}
										// Change records are suppressed while the strength is set
										// inside the open update, and re-enabled before the update
										// is closed.
										Game.Events.IsSuppressingChangeRecords = true;
										m.SetStrength(fsPost + gains);
										Game.Events.IsSuppressingChangeRecords = false;
										Game.Events.CloseUpdate(events);
									}
									else
									{
										m.SetStrength(fsPost + gains);
									}
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Adds up PercentToFraction over every RecoveryRateTacticEffect and ignores all other
		/// effects. An empty list gives 0. Two recovery effects of 0.1 and 0.05 give 0.15.
		/// </summary>
		private float GetRecoveryRateModifier(IList<ITacticEffect> effectList)
		{
			float result = 0f;
			for (int i = 0; i < effectList.Count; i++)
			{
				TacticEffects.RecoveryRateTacticEffect recoveryRateTacticEffect = effectList[i] as TacticEffects.RecoveryRateTacticEffect;
				if (recoveryRateTacticEffect != null)
					result += recoveryRateTacticEffect.PercentToFraction;
			}
			return result;
		}
	}
}
