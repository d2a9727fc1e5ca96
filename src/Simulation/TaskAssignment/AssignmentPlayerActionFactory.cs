/*
 * Supplies assignment-related player actions as lazy iterators. The parameterless GetActions wraps
 * each unassigned valid assignment in an AssignmentPlayerAction. Then, for each active assignment
 * of the player house, it yields a stop action, preceded by a move action when the assignment is
 * location sensitive. The overloads for a character, house or star system yield what AssignmentDom
 * returns unchanged.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Memory.Collections;

namespace Telmetra.StarDynasties.Engine.Simulation.TaskAssignment
{
	internal class AssignmentPlayerActionFactory : PlayerActionFactory
	{
		private readonly AssignmentDom AssignmentDom;

		public AssignmentPlayerActionFactory(Game game) : base(game)
		{
			AssignmentDom = Game.Domains.Get<AssignmentDom>();
		}

		public override IEnumerable<ICharacterAction> GetActions()
		{
			// The using spans the yields, so the pooled list is disposed only once enumeration
			// finishes or the enumerator is disposed.
			using (var assignments = AssignmentDom.GetUnassignedValidPlayer())
			{
				for (int i = 0; i < assignments.Count; i++)
				{
					yield return new AssignmentPlayerAction(Game, assignments[i]);
				}
			}
			var assignment = Game.PlayerHouse.Get<HouseAssignment>();
			// A player house without a HouseAssignment yields only the unassigned actions.
			if (assignment != null)
				for (int i = 0; i < assignment.ActiveAssignmentList.Count; i++)
				{
					if (assignment.ActiveAssignmentList[i].IsLocationSensitive)
						yield return new MoveAssignmentPlayerAction(Game, assignment.ActiveAssignmentList[i]);
					yield return new StopAssignmentPlayerAction(Game, assignment.ActiveAssignmentList[i]);
				}
		}

		public override IEnumerable<ICharacterAction> GetActions(Character character)
		{
			using (var assignments = AssignmentDom.GetUnassignedPlayer(character))
			{
				for (int i = 0; i < assignments.Count; i++)
				{
					yield return assignments[i];
				}
			}
		}

		public override IEnumerable<ICharacterAction> GetActions(House house)
		{
			using (var assignments = AssignmentDom.GetUnassignedPlayer(house))
			{
				for (int i = 0; i < assignments.Count; i++)
				{
					yield return assignments[i];
				}
			}
		}

		public override IEnumerable<ICharacterAction> GetActions(StarSystem starSystem)
		{
			using (var assignments = AssignmentDom.GetUnassignedPlayer(starSystem))
			{
				for (int i = 0; i < assignments.Count; i++)
				{
					yield return assignments[i];
				}
			}
		}
	}
}
