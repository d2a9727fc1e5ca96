/*
 * Gives a house a growing bonus to attacking fleet strength at one target system while the
 * assignment runs. DoSpecific records the start tick and puts a flag effect on the house. That
 * effect hands out a fleet strength modifier which asks the assignment for its bonus each time it
 * is read. The bonus therefore rises with the sunk duration cost, up to a 50% cap, without the
 * effect being replaced. StopSpecific removes the house's matching flag effects. A nested utility
 * class scores the assignment for the AI: leading houses use faction combat predictions, other
 * houses use their head's feelings towards the target's ruler.
 */
using System;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Persistence;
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

internal class ImproveAttackAssignment : AssignmentOnSystem
{
	/// <summary>
	/// Instances come from the base pooled Get and have their assignment reference set afterwards.
	/// OnRelease clears that reference so a released instance no longer points at the assignment.
	/// </summary>
	private class ImproveAttackFlagEffect : DisposablePooledObject, IAttackOnTargetSystemFlagEffect, IFlagEffect, IPersistable
	{
		private class FleetStrengthModifier : IFleetStrengthModifier, ITextAppendable, IPersistable, IDynamicFleetStrengthModifier
		{
			[PersistableField]
			private ImproveAttackAssignment Assignment;

			/// <summary>
			/// Converts the assignment's percent into a fraction. Example: 200 sunk out of a
			/// duration of 400 gives 50 × 0.5 = 25%, so Bonus is 0.25.
			/// </summary>
			public float Bonus => Assignment.CalculateCurrentBonus() / 100f;

			public LazyText Description => LazyText.Get("Attacking Fleet Strength (Planned Attack - ", Assignment.House, ")");

			public void AppendTo(LazyText text, TextContext context)
			{
				// Multiplies the fraction back by 100 so the text shows a whole signed percent.
				LazyTextAppendFormattedExtensions.AppendColorCodedSigned(text, Bonus * 100f, 0, "%").Append(" Attacking Fleet Strength (Planned Attack - ", Assignment.House, ")");
			}

			public FleetStrengthModifier(ImproveAttackAssignment assignment)
			{
				Assignment = assignment;
			}
		}

		[PersistableField]
		private ImproveAttackAssignment Assignment;

		/// <summary>
		/// StopSpecific compares this against the assignment's target to decide which effects to
		/// remove.
		/// </summary>
		public StarSystem TargetSystem => Assignment.TargetSystem;

		private ImproveAttackFlagEffect()
		{
		}

		public static ImproveAttackFlagEffect Get(ImproveAttackAssignment assignment)
		{
			ImproveAttackFlagEffect improveAttackFlagEffect = Get(() => new ImproveAttackFlagEffect(), 128);
			improveAttackFlagEffect.Assignment = assignment;
			return improveAttackFlagEffect;
		}

		protected override void OnRelease()
		{
			Assignment = null;
		}

		public LazyText GetDescription()
		{
			return LazyText.Get("Improve Attack Flag Effect - ", TargetSystem);
		}

		public void Added()
		{
		}

		public void Removed()
		{
		}

		/// <summary>
		/// Returns a new modifier on each call. It keeps the assignment rather than a number, so
		/// the bonus is always current.
		/// </summary>
		public IFleetStrengthModifier GetFleetStrengthModifier()
		{
			return new FleetStrengthModifier(Assignment);
		}
	}

	private class ImproveAttackUtility : AssignmentUtility<ImproveAttackAssignment>
	{
		public ImproveAttackUtility(ImproveAttackAssignment assignment)
			: base(assignment)
		{
		}

		/// <summary>
		/// Returns 0 when a leading house has no faction, combat map or politics map, or when the
		/// target has no ruler.
		/// </summary>
		protected override float GetUtilityAtMaxEffectiveness()
		{
			float utility = 0f;
			if (Assignment.House.IsLeading())
			{
				Faction faction = Assignment.House.GetFaction();
				if (faction != null)
				{
					CombatMap combatMap;
					// An archon reads its league's combat map; any other leading house reads its
					// faction's map.
					if (Assignment.House.IsArchon())
					{
						combatMap = Assignment.House.GetLeague().Get<LeagueCombatMap>();
					}
					else
					{
						combatMap = faction.Get<FactionCombatMap>();
					}
					if (combatMap != null)
					{
						FactionPoliticsMap politicsMap = faction.Get<FactionPoliticsMap>();
						if (politicsMap != null)
						{
							// Maps the politics heuristic for the target's faction from [-1, 1] to
							// [1, 0]. A heuristic of -1 scores 1, 0 scores 0.5, and 1 scores 0.
							utility = ExtraMath.LinearMap(politicsMap.GetHeuristic(Assignment.TargetSystem.Faction), -1f, 1f, 1f, 0f);
							CombatMap.CombatPrediction attack = combatMap.GetAttack(Assignment.TargetSystem);
							// Scales by the predicted change from adding half the attack strength,
							// the same fraction as the 50% cap.
							utility *= CombatPrediction.CalcPWCDelta(attack.Strength, attack.Strength * 0.5f, attack.OpponentStrength);
						}
					}
				}
			}
			else
			{
				// For a house that is not leading, the score comes from how its head sees the
				// target's ruler.
				Character currentHead = Assignment.House.GetCurrentHead();
				Character currentRuler = Assignment.TargetSystem.GetCurrentRuler();
				// A target whose ruling house moved away has no ruler to weigh.
				if (currentRuler == null)
					return 0f;
				RelationshipsDom relationshipsDom = Assignment.Game.Domains.Get<RelationshipsDom>();
				KinshipDom kinshipDom = Assignment.Game.Domains.Get<KinshipDom>();
				PoliticsDom politicsDom = Assignment.Game.Domains.Get<PoliticsDom>();
				// Approval plus kinship is mapped the same way as the heuristic above. Example:
				// approval 0.2 plus kinship 0 gives 0.4.
				utility = ExtraMath.LinearMap(relationshipsDom.GetAdjApprovalTowards(currentHead, currentRuler) + kinshipDom.CalculateAdjKinshipFactor(currentHead, currentRuler, false), -1f, 1f, 1f, 0f);
				// Scales by the head's median approval, mapped from [0, 0.5] to [0, 1]. Example:
				// 0.25 becomes 0.5, so the 0.4 above turns into 0.2.
				utility *= ExtraMath.LinearMap(politicsDom.PoliticalBase.GetMedianApproval(currentHead, null), 0f, 0.5f, 0f, 1f);
			}
			return utility;
		}
	}

	/// <summary>
	/// The cap on the attack bonus, in percent.
	/// </summary>
	private const float MaxAttackBonus = 50f;

	/// <summary>
	/// Set to the galaxy's current tick when the assignment starts.
	/// </summary>
	[PersistableField]
	private int StartTick;

	/// <summary>
	/// Takes an instance from the pool and initializes it with this type's id, the factory, the
	/// house and the target.
	/// </summary>
	public static ImproveAttackAssignment Get(Game game, ImproveAttackAssignmentFactory factory, House house, StarSystem targetSystem)
	{
		ImproveAttackAssignment improveAttackAssignment = Get(() => new ImproveAttackAssignment(), 128);
		improveAttackAssignment.InitializeAssignmentOnSystem(game, "Military.ImproveAttackAssignment", factory, house, targetSystem);
		return improveAttackAssignment;
	}

	private ImproveAttackAssignment()
	{
	}

	/// <summary>
	/// The second level of the hierarchy is the target faction's name, so the action is grouped by
	/// enemy faction.
	/// </summary>
	public override string[] GetPlayerActionHierarchy()
	{
		return new string[2]
		{
			"Military and War",
			TargetSystem.Faction.GetName(true)
		};
	}

	public override string GetPlayerActionCategory(Entity context)
	{
		if (context is StarSystem)
		{
			return "Military";
		}
		return base.GetPlayerActionCategory(context);
	}

	/// <summary>
	/// Inactive assignments show the full cap and how many turns it would take at the given
	/// effectiveness. Once the duration cost is fully paid, the text shows the cap while active.
	/// Otherwise it shows the current bonus to one decimal, then the cap and the turns left.
	/// </summary>
	public override void AppendEffectDescription(LazyText text, TextContext context, float atEffectiveness)
	{
		if (State == AssignmentState.Inactive)
		{
			LazyTextAppendFormattedExtensions.AppendColorCodedSigned(text.Append("Gain "), MaxAttackBonus, 0, "%").Append(" Fleet Strength at ", TargetSystem, " over <v>" + CalculateTurnsLeft(atEffectiveness) + "</v> turns");
		}
		else if (IsDurationCostPaid)
		{
			LazyTextAppendFormattedExtensions.AppendColorCodedSigned(text, MaxAttackBonus, 0, "%").Append(" Fleet Strength at ", TargetSystem, " while active");
		}
		else
		{
			LazyTextAppendFormattedExtensions.AppendColorCodedSigned(LazyTextAppendFormattedExtensions.AppendColorCodedSigned(text, CalculateCurrentBonus(), 1, "%").Append(" Fleet Strength at ", TargetSystem, " ("), MaxAttackBonus, 0, "%").Append(" in " + CalculateTurnsLeft() + " turns)");
		}
	}

	public override void AppendEffectDescription(LazyText text, TextContext context)
	{
		LazyTextAppendFormattedExtensions.AppendColorCodedSigned(text.Append("Gain "), MaxAttackBonus, 0, "%").Append(" Fleet Strength at ", TargetSystem, " over time");
	}

	protected override IAssignmentUtility GetUtility()
	{
		return new ImproveAttackUtility(this);
	}

	protected override void DoSpecific()
	{
		base.DoSpecific();
		StartTick = Game.Galaxy.CurrentTime.Tick;
		// The flag effect holds this assignment, and its modifier reads CalculateCurrentBonus
		// live.
		House.Get<EntityFlags>().AddFlagEffect(ImproveAttackFlagEffect.Get(this));
	}

	protected override void StopSpecific()
	{
		base.StopSpecific();
		// Removes every ImproveAttackFlagEffect on the house that targets this system, not only
		// the one this instance added.
		EntityFlags entityFlags = House.Get<EntityFlags>();
		using PooledList<ImproveAttackFlagEffect> pooledList = entityFlags.GetAllFlagEffects<ImproveAttackFlagEffect>();
		for (int i = 0; i < pooledList.Count; i++)
		{
			if (pooledList[i].TargetSystem == TargetSystem)
			{
				entityFlags.RemoveFlagEffect(pooledList[i]);
			}
		}
	}

	private float CalculateCurrentBonus()
	{
		// Math.Min caps the ratio at 1, so the bonus stops at MaxAttackBonus once the sunk cost
		// reaches Factory.Duration.
		return MaxAttackBonus * Math.Min(1f, SunkDurationCost / Factory.Duration);
	}
}
