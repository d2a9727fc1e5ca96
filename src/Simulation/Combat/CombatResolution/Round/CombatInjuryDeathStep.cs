/*
 * After the last round, each side whose losses reach at least 0.34 of its starting strength puts
 * its commanders at risk. Each eligible commander rolls once for death and, if that misses, once
 * for injury, with both chances scaled by the loss ratio. Characters passed to ProtectCharacter
 * are skipped until Reset clears them. Each death or injury runs inside an event update opened
 * before it and closed after it. The fleet is then recalculated.
 */
using System;
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.HealthSys;
using Telmetra.StarDynasties.Engine.Inheritance;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Simulation.Military;

namespace Telmetra.StarDynasties.Engine.Simulation.Combat.CombatResolution.Round
{
	internal class CombatInjuryDeathStep
	{
		/// <summary>
		/// Example: a loss ratio of 0.5 passes the threshold and gives an injury chance of 0.2 and
		/// a death chance of 0.05.
		/// </summary>
		internal const float MinRatioForConsequence = 0.34f;
		internal const float InjuryChanceMultiplier = 0.4f;
		internal const float DeathChanceMultiplier = 0.1f;

		private readonly Combat Combat;
		private Game Game
		{
			get { return Combat.Game; }
		}

		private readonly List<Character> ProtectedCharacterList = new List<Character>();

		public CombatInjuryDeathStep(Combat combat)
		{
			this.Combat = combat;
		}

		public void Reset()
		{
			ProtectedCharacterList.Clear();
		}

		public void Do(CombatRound lastRound)
		{
			// The attacker's ratio is damage dealt by the defender over the attacker's starting
			// strength, which is the fraction of its fleet the attacker lost.
			float attackerDamageRatio = lastRound.DamageStep.DefenderDamageDealt.Total/
			                     lastRound.DamageStep.AttackerStartFleetStrength.Total;
			float defenderDamageRatio = lastRound.DamageStep.AttackerDamageDealt.Total/
								 lastRound.DamageStep.DefenderStartFleetStrength.Total;

			if (attackerDamageRatio >= MinRatioForConsequence)
			{
				// The losing side's commanders are at risk, and the opposing fleet is passed along
				// as the source of the harm.
				Do(Combat.Plan.AttackingFleet, Combat.Plan.DefendingFleet, attackerDamageRatio*InjuryChanceMultiplier, attackerDamageRatio*DeathChanceMultiplier);
			}
			if (defenderDamageRatio >= MinRatioForConsequence)
			{
				Do(Combat.Plan.DefendingFleet, Combat.Plan.AttackingFleet, defenderDamageRatio * InjuryChanceMultiplier, defenderDamageRatio * DeathChanceMultiplier);
			}
		}

		/// <summary>
		/// Null and already protected characters are ignored, so the list holds no duplicates.
		/// </summary>
		public void ProtectCharacter(Character character)
		{
			if (character != null && !ProtectedCharacterList.Contains(character))
			{
				ProtectedCharacterList.Add(character);
			}
		}

		private void Do(Fleet fleet, Fleet opponentFleet, float injuryChance, float deathChance)
		{
			// Sized for one commander per participant house plus the leader; the using block
			// returns the pooled list.
			using (PooledList<Character> commanderList = PooledList<Character>.Get(fleet.ParticipantHouseList.Count + 1))
			{
				for (int index = 0; index < fleet.ParticipantHouseList.Count; ++index)
				{
					Character com = fleet.GetCommander(fleet.ParticipantHouseList[index]);
					if (com != null)
					{
						commanderList.Add(com);
					}
				}

				// The leading house's commander is added only if the per-house loop has not
				// already listed them.
				Character leaderCom = fleet.GetCommander(fleet.FleetLeadingHouse);
				if (leaderCom != null && !commanderList.Contains(leaderCom))
				{
					commanderList.Add(leaderCom);
				}

				for (int index = 0; index < commanderList.Count; ++index)
				{
					//Commander Death
					if (commanderList[index].IsEnabled && !ProtectedCharacterList.Contains(commanderList[index]))
					{
						// Death is rolled first and injury only if it misses, so a commander gets
						// at most one outcome per call.
						if ((float)this.Game.Random.NextDouble() < deathChance)
						{
							EventUpdate eu = this.Game.Events.OpenUpdate("Combat.KilledInCombatUpdate",
							                                               ContextWhileOpen.Normal,
							                                               StoryAbstraction.TightDependent);
							eu.SetLocation(this.Combat.Location, null);
							eu.AddRelatedCharacter(commanderList[index], MinimumImportance.Medium, "Character");
							// Only the fleet leader's death is also shown to the player character,
							// and only when the player's house fights on either side.
							if (fleet.GetCommander(fleet.FleetLeadingHouse) == commanderList[index])
							{
								if (fleet.ParticipantHouseList.Contains(this.Game.PlayerHouse) ||
									opponentFleet.ParticipantHouseList.Contains(this.Game.PlayerHouse))
								{
									eu.AddShownAdditionalToCharacter(this.Game.PlayerCharacter, true);
								}
							}
							// The edge is set and the inheritance call made while the update is
							// open, so the death is handled inside it.
							this.Game.Events.SetNextChildEdge(StoryAbstraction.Replace);
							this.Game.Domains.Get<InheritanceDom>().DeathInheritance.CharacterDied(commanderList[index],
																								   opponentFleet.FleetLeader);
							this.Game.Events.CloseUpdate(eu);
						}
						//Or Injury
						else if (!commanderList[index].IsIll() && (float)this.Game.Random.NextDouble() < injuryChance)
						{
							EventUpdate eu = this.Game.Events.OpenUpdate("Combat.InjuryUpdate", ContextWhileOpen.Normal,
							                                               StoryAbstraction.TightDependent);
							eu.SetLocation(this.Combat.Location, null);
							eu.AddRelatedCharacter(commanderList[index], MinimumImportance.Medium, "Character");
							this.Game.Events.SetNextChildEdge(StoryAbstraction.Replace);
							commanderList[index].Get<CharacterHealth>().BecomeIll(opponentFleet.FleetLeader, null);
							this.Game.Events.CloseUpdate(eu);
						}
					}
				}
			}
			// Runs even when no commander was harmed.
			fleet.Recalculate();
		}
	}
}
