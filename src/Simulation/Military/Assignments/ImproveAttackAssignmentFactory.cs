/*
 * Creates plan-attack assignments aimed at populated systems. The player can target only systems
 * outside the player's own domain. AI houses get one candidate for each populated system in their
 * domain's nearby list. The constructor sets a duration of 400 and turns on sunk-cost tracking;
 * ImproveAttackAssignment divides the sunk cost by that duration to grow its bonus. The
 * assignee-driven action builds the same assignment for the player house once a target system is
 * chosen.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.RevisedTutorial;
using Telmetra.StarDynasties.Engine.Simulation.ProximitySys;
using Telmetra.StarDynasties.Engine.Simulation.Roles;
using Telmetra.StarDynasties.Engine.Simulation.TaskAssignment;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.Military.Assignments;

internal class ImproveAttackAssignmentFactory : AssignmentOnSystemFactory
{
	/// <summary>
	/// Supplies the base action with a player-house plan-attack assignment for whichever system it
	/// targets.
	/// </summary>
	private class ImproveAttackAssigneeAction : AssigneePlayerActionOnSystem<ImproveAttackAssignmentFactory>
	{
		public ImproveAttackAssigneeAction(Game game, ImproveAttackAssignmentFactory factory, Character assignee)
			: base(game, factory, assignee)
		{
		}

		protected override AssignmentOnSystem GetAssignment(StarSystem targetSystem)
		{
			return ImproveAttackAssignment.Get(Game, Factory, Game.PlayerHouse, targetSystem);
		}
	}

	public ImproveAttackAssignmentFactory(Game game)
		: base(game, "Military.ImproveAttackAssignmentFactory", HouseRole.Military, typeof(ImproveAttackAssignment), "Military.ImproveAttackAssignment.Title.StarSystem")
	{
		TutorialLock = TutorialLock.PlanAttackAssignment;
		IsLocationSensitive = true;
		CanOnlyTargetDomainNearbySystems = true;
		TrackSunkDurationCost = true;
		// This is the sunk cost at which the attack bonus reaches its cap. Example: 100 sunk gives
		// 50 × 100/400 = 12.5%.
		Duration = 400f;
		IconID = "assignment_improveattack";
		UpdateImageKey = "planattack";
	}

	public override void AppendEffectDescription(LazyText text, TextContext context)
	{
		text.Append("Gradually gain a bonus to your fleet strength when attacking a chosen system");
	}

	public override void AppendUnassignedFilteredAI(House house, IList<Assignment> list)
	{
		// Candidates come from the domain's proximity checker, not from the domain's own systems.
		IList<StarSystem> systems = house.GetDomain().Get<IProximityChecker>().NearbySystemList;
		for (int i = 0; i < systems.Count; i++)
		{
			if (systems[i].IsPopulated())
			{
				// Unlike the player path, this does not test domain membership, so a nearby system
				// in the house's own domain can still be a candidate.
				list.Add(ImproveAttackAssignment.Get(Game, this, house, systems[i]));
			}
		}
	}

	public override void AppendUnassignedPlayer(Entity target, IList<Assignment> list)
	{
		// The membership test is negated, the reverse of hide fleet: only populated systems
		// outside the player's domain are offered.
		if (target is StarSystem starSystem && starSystem.IsPopulated() && !CoreDom.Traversal.IsMemberOfDomainOf(Game.PlayerHouse, starSystem))
		{
			list.Add(ImproveAttackAssignment.Get(Game, this, Game.PlayerHouse, starSystem));
		}
	}

	public override ICharacterAction GetAssigneeDrivenPlayerAction(Character assignee)
	{
		return new ImproveAttackAssigneeAction(Game, this, assignee);
	}
}
