/*
 * Creates hide-fleet assignments that target star systems in a house's own domain. There are three
 * entry points. The AI path offers one assignment for each system in the house's domain. The
 * player path offers one only when the chosen entity is a populated system in the player's domain.
 * The assignee-driven action builds the same kind of assignment for the player house once a target
 * system is known. Every path calls HideFleetAssignment.Get with this factory, so they all share
 * the settings made in the constructor.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.RevisedTutorial;
using Telmetra.StarDynasties.Engine.Simulation.Roles;
using Telmetra.StarDynasties.Engine.Simulation.TaskAssignment;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.Military.Assignments;

internal class HideFleetAssignmentFactory : AssignmentOnSystemFactory
{
	/// <summary>
	/// Lets the player start from a character rather than a system; the base action calls
	/// GetAssignment to get the assignment for whichever system ends up targeted.
	/// </summary>
	private class HideFleetAssigneeAction : AssigneePlayerActionOnSystem<HideFleetAssignmentFactory>
	{
		public HideFleetAssigneeAction(Game game, HideFleetAssignmentFactory factory, Character assignee)
			: base(game, factory, assignee)
		{
		}

		protected override AssignmentOnSystem GetAssignment(StarSystem targetSystem)
		{
			return HideFleetAssignment.Get(Game, Factory, Game.PlayerHouse, targetSystem);
		}
	}

	public HideFleetAssignmentFactory(Game game)
		: base(game, "Military.HideFleetAssignmentFactory", HouseRole.Military, typeof(HideFleetAssignment), "Military.HideFleetAssignment.Title.StarSystem")
	{
		// These flags are set on the base factory and read by the shared assignment code, not by
		// this class.
		IsLocationSensitive = true;
		CanOnlyTargetDomainSystems = true;
		TrackSunkDurationCost = true;
		IconID = "assignment_hidefleet";
		UpdateImageKey = "hiddenfleet";
		TutorialLock = TutorialLock.AllMilitaryAssignments;
	}

	public override void AppendEffectDescription(LazyText text, TextContext context)
	{
		text.Append("From the next turn: Bonus to your chance of maintaining surprise when a chosen system joins your fleet in combat");
	}

	/// <summary>
	/// Unlike the player path, this adds every system in the domain without checking IsPopulated,
	/// so AI candidates can include unpopulated systems.
	/// </summary>
	public override void AppendUnassignedFilteredAI(House house, IList<Assignment> list)
	{
		using PooledList<StarSystem> pooledList = CoreDom.Traversal.GetSystems(house.GetDomain());
		// The pooled list comes from a using declaration, so it is disposed when the method
		// returns, after all assignments are added.
		for (int i = 0; i < pooledList.Count; i++)
		{
			list.Add(HideFleetAssignment.Get(Game, this, house, pooledList[i]));
		}
	}

	public override void AppendUnassignedPlayer(Entity target, IList<Assignment> list)
	{
		// All three tests must pass: a star system, populated, and in the player house's domain;
		// anything else adds nothing to the list.
		if (target is StarSystem starSystem && starSystem.IsPopulated() && CoreDom.Traversal.IsMemberOfDomainOf(Game.PlayerHouse, starSystem))
		{
			list.Add(HideFleetAssignment.Get(Game, this, Game.PlayerHouse, starSystem));
		}
	}

	public override ICharacterAction GetAssigneeDrivenPlayerAction(Character assignee)
	{
		return new HideFleetAssigneeAction(Game, this, assignee);
	}
}
