/*
 * Gives a house a bonus to defending fleet strength at one target system while the assignment
 * runs. The bonus equals half the assignment's effectiveness percent. DoSpecific adds a flag
 * effect to the house; its modifier recomputes the bonus from the current effectiveness every time
 * it is read. StopSpecific removes the house's matching flag effects. The AI utility takes the
 * largest threat from nearby powers and weights it by how important the target system is.
 */
using System;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.ProximitySys;
using Telmetra.StarDynasties.Engine.Simulation.Combat.AI;
using Telmetra.StarDynasties.Engine.Simulation.Combat.CombatResolution;
using Telmetra.StarDynasties.Engine.Simulation.Combat.Components;
using Telmetra.StarDynasties.Engine.Simulation.Flags;
using Telmetra.StarDynasties.Engine.Simulation.Military.Components;
using Telmetra.StarDynasties.Engine.Simulation.Military.Creator;
using Telmetra.StarDynasties.Engine.Simulation.Politics;
using Telmetra.StarDynasties.Engine.Simulation.Politics.AI;
using Telmetra.StarDynasties.Engine.Simulation.ProximitySys;
using Telmetra.StarDynasties.Engine.Simulation.TaskAssignment;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Simulation.Military.Assignments;

internal class ImproveDefenseAssignment : AssignmentOnSystem
{
	/// <summary>
	/// Pooled like the attack flag effect: OnRelease clears the assignment reference.
	/// GetDescription returns empty text.
	/// </summary>
	private class ImprovedDefensesFlagEffect : DisposablePooledObject, IDefensiveFleetStrengthBonusFlagEffect, IFlagEffect, IPersistable
	{
		private class FleetStrengthModifier : IFleetStrengthModifier, ITextAppendable, IPersistable, IDynamicFleetStrengthModifier
		{
			[PersistableField]
			private ImproveDefenseAssignment Assignment;

			/// <summary>
			/// Example: an effectiveness of 80 gives 40%, so Bonus is 0.4.
			/// </summary>
			public float Bonus => Assignment.CalculateBonus() / 100f;

			public LazyText Description => LazyText.Get("Defending Fleet Strength (Improved Defenses - ", Assignment.House, ")");

			public void AppendTo(LazyText text, TextContext context)
			{
				LazyTextAppendFormattedExtensions.AppendColorCodedSigned(text, Bonus * 100f, 0, "%").Append(" Defending Fleet Strength (Improved Defenses - ", Assignment.House, ")");
			}

			public FleetStrengthModifier(ImproveDefenseAssignment assignment)
			{
				Assignment = assignment;
			}
		}

		[PersistableField]
		private ImproveDefenseAssignment Assignment;

		public StarSystem StarSystem => Assignment.TargetSystem;

		private ImprovedDefensesFlagEffect()
		{
		}

		public static ImprovedDefensesFlagEffect Get(ImproveDefenseAssignment assignment)
		{
			ImprovedDefensesFlagEffect improvedDefensesFlagEffect = Get(() => new ImprovedDefensesFlagEffect(), 128);
			improvedDefensesFlagEffect.Assignment = assignment;
			return improvedDefensesFlagEffect;
		}

		protected override void OnRelease()
		{
			Assignment = null;
		}

		public LazyText GetDescription()
		{
			return LazyText.Empty;
		}

		public void Added()
		{
		}

		public void Removed()
		{
		}

		public IFleetStrengthModifier GetFleetStrengthModifier()
		{
			return new FleetStrengthModifier(Assignment);
		}
	}

	private class ImproveDefenseUtility : AssignmentUtility<ImproveDefenseAssignment>
	{
		public ImproveDefenseUtility(ImproveDefenseAssignment assignment)
			: base(assignment)
		{
		}

		/// <summary>
		/// The threat is chosen by whether the house is leading, then scaled by
		/// GetSystemValueMultiplier.
		/// </summary>
		protected override float GetUtilityAtMaxEffectiveness()
		{
			float utility;
			if (Assignment.House.IsLeading())
			{
				utility = GetDefenseRequirementForLeadingHouse();
			}
			else
			{
				utility = GetDefenseRequirementForRulingHouse();
			}
			utility *= GetSystemValueMultiplier();
			return utility;
		}

		/// <summary>
		/// Stays 0 when the faction, combat map, politics map or the target's StarProximity is
		/// missing. Otherwise it keeps the largest requirement across nearby factions.
		/// </summary>
		private float GetDefenseRequirementForLeadingHouse()
		{
			float requirement = 0f;
			if (Assignment.House.GetFaction() != null)
			{
				CombatMap combatMap;
				if (Assignment.House.IsArchon())
				{
					combatMap = Assignment.House.GetLeague().Get<LeagueCombatMap>();
				}
				else
				{
					combatMap = Assignment.House.GetFaction().Get<FactionCombatMap>();
				}
				if (combatMap != null)
				{
					FactionPoliticsMap politicsMap = Assignment.House.GetFaction().Get<FactionPoliticsMap>();
					if (politicsMap != null)
					{
						StarProximity starProximity = Assignment.TargetSystem.Get<StarProximity>();
						if (starProximity != null)
						{
							for (int i = 0; i < starProximity.NearbyFactionList.Count; i++)
							{
								requirement = Math.Max(requirement, GetDefenseRequirementAgainstFaction(politicsMap, combatMap, starProximity.NearbyFactionList[i]));
							}
							for (int j = 0; j < starProximity.NearbyLeagueList.Count; j++)
							{
								Faction masterFaction = starProximity.NearbyLeagueList[j].MasterFaction;
								// A master faction that is already nearby was scored in the first
								// loop, so it is skipped here.
								if (!starProximity.IsNearbyTo(masterFaction))
								{
									requirement = Math.Max(requirement, GetDefenseRequirementAgainstFaction(politicsMap, combatMap, masterFaction));
								}
							}
						}
					}
				}
			}
			return requirement;
		}

		private float GetDefenseRequirementAgainstFaction(FactionPoliticsMap politicsMap, CombatMap combatMap, Faction nearbyFaction)
		{
			// Friend-foe score mapped from [-1, 1] to [1, 0], times the opponent's win chance from
			// the defense prediction. Example: score 0 and OpponentPWC 0.6 give 0.5 × 0.6 = 0.3.
			return ExtraMath.LinearMap(politicsMap.GetFriendFoeScore(nearbyFaction), -1f, 1f, 1f, 0f) * combatMap.GetDefense(nearbyFaction, Assignment.TargetSystem).OpponentPWC;
		}

		/// <summary>
		/// Stays 0 without a current head or HouseMilitary. Otherwise it takes the largest threat
		/// from the rulers of populated nearby systems.
		/// </summary>
		private float GetDefenseRequirementForRulingHouse()
		{
			float requirement = 0f;
			RelationshipsDom relationshipsDom = Assignment.Game.Domains.Get<RelationshipsDom>();
			KinshipDom kinshipDom = Assignment.Game.Domains.Get<KinshipDom>();
			Character currentHead = Assignment.House.GetCurrentHead();
			HouseMilitary houseMilitary = Assignment.House.Get<HouseMilitary>();
			if (currentHead != null && houseMilitary != null)
			{
				StarProximity starProximity = Assignment.TargetSystem.Get<StarProximity>();
				if (starProximity != null)
				{
					for (int i = 0; i < starProximity.NearbySystemList.Count; i++)
					{
						if (starProximity.NearbySystemList[i].IsPopulated())
						{
							Character currentRuler = starProximity.NearbySystemList[i].GetCurrentRuler();
							HouseMilitary rulerMilitary = starProximity.NearbySystemList[i].RulingHouse.Get<HouseMilitary>();
							if (currentRuler != null && rulerMilitary != null)
							{
								// This range runs from -1 to 0.5, so a friendlier sum reaches a
								// low threat sooner than in the attack utility. Example: a sum of
								// -0.25 maps to 0.5.
								float threat = ExtraMath.LinearMap(relationshipsDom.GetAdjApprovalTowards(currentHead, currentRuler) + kinshipDom.CalculateAdjKinshipFactor(currentHead, currentRuler, false), -1f, 0.5f, 1f, 0f);
								// Weighted by the chance that the ruler's house military beats
								// this house's military.
								threat *= CombatPrediction.EstimateProbWinCombat(rulerMilitary.Strength, houseMilitary.Strength);
								requirement = Math.Max(requirement, threat);
							}
						}
					}
				}
			}
			return requirement;
		}

		private float GetSystemValueMultiplier()
		{
			float result;
			// The home system counts fully, another system in the house's faction counts 0.75, and
			// any other system counts 0.5.
			if (Assignment.House.HomeSystem == Assignment.TargetSystem)
			{
				result = 1f;
			}
			else if (Assignment.House.GetFaction() == Assignment.TargetSystem.Faction)
			{
				result = 0.75f;
			}
			else
			{
				result = 0.5f;
			}
			return result;
		}
	}

	public static ImproveDefenseAssignment Get(Game game, ImproveDefenseAssignmentFactory factory, House house, StarSystem targetSystem)
	{
		ImproveDefenseAssignment improveDefenseAssignment = Get(() => new ImproveDefenseAssignment(), 128);
		improveDefenseAssignment.InitializeAssignmentOnSystem(game, "Military.ImproveDefenseAssignment", factory, house, targetSystem);
		return improveDefenseAssignment;
	}

	private ImproveDefenseAssignment()
	{
	}

	protected override IAssignmentUtility GetUtility()
	{
		return new ImproveDefenseUtility(this);
	}

	public override string[] GetPlayerActionHierarchy()
	{
		return new string[2] { "Military and War", "Improve Defenses" };
	}

	public override string GetPlayerActionCategory(Entity context)
	{
		if (context is StarSystem)
		{
			return "Military";
		}
		return base.GetPlayerActionCategory(context);
	}

	public override void AppendEffectDescription(LazyText text, TextContext context, float atEffectiveness)
	{
		double bonus = CalculateBonus(atEffectiveness);
		// The bonus is rounded to a whole percent before it is shown.
		LazyTextAppendFormattedExtensions.AppendColorCodedSigned(text, (float)(int)Math.Round(bonus), 0, "%").Append(" Defender Fleet Strength at ", TargetSystem);
	}

	public override void AppendEffectDescription(LazyText text, TextContext context)
	{
		// Effectiveness 0 and 100 give the range shown, +0% to +50%.
		double minBonus = CalculateBonus(0f);
		double maxBonus = CalculateBonus(100f);
		LazyTextAppendFormattedExtensions.AppendColorCodedSigned(LazyTextAppendFormattedExtensions.AppendColorCodedSigned(text, (float)(int)Math.Round(minBonus), 0, "%").Append(" to "), (float)(int)Math.Round(maxBonus), 0, "%").Append(" Defender Fleet Strength at ", TargetSystem);
	}

	protected override void DoSpecific()
	{
		base.DoSpecific();
		House.Get<EntityFlags>().AddFlagEffect(ImprovedDefensesFlagEffect.Get(this));
	}

	protected override void StopSpecific()
	{
		base.StopSpecific();
		EntityFlags entityFlags = House.Get<EntityFlags>();
		using PooledList<ImprovedDefensesFlagEffect> pooledList = entityFlags.GetAllFlagEffects<ImprovedDefensesFlagEffect>();
		for (int i = 0; i < pooledList.Count; i++)
		{
			if (pooledList[i].StarSystem == TargetSystem)
			{
				entityFlags.RemoveFlagEffect(pooledList[i]);
			}
		}
	}

	private float CalculateBonus(float atEffectiveness)
	{
		// Example: effectiveness 60 gives a bonus of 30%.
		return atEffectiveness * 0.5f;
	}

	private float CalculateBonus()
	{
		// Uses the assignment's current effectiveness, so the modifier changes as the
		// effectiveness changes.
		return CalculateBonus(CalculateEffectiveness(null, ""));
	}
}
