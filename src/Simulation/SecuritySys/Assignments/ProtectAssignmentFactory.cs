/*
 * Configures the protection assignment type for the security role, requiring a target who is a
 * house member other than the assignee. It produces ProtectAssignments for AI houses, for the
 * player from a chosen target, and from an assignee-first player action.
 */
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Simulation.Roles;
using Telmetra.StarDynasties.Engine.Simulation.TaskAssignment;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Text;
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.RevisedTutorial;
using Telmetra.StarDynasties.Engine.DomainComponentModel;

namespace Telmetra.StarDynasties.Engine.Simulation.SecuritySys.Assignments
{
	internal class ProtectAssignmentFactory : AssignmentOnCharacterFactory
	{
		public ProtectAssignmentFactory(Game game) : base(game, "Security.ProtectAssignmentFactory", HouseRole.Security, typeof(ProtectAssignment), "Security.ProtectAssignment.Title.Character")
		{
			IsLocationSensitive = true;
			IsVariableLocation = true;
			CanTargetBeAssignee = false;
			CanOnlyTargetHouseMembers = true;
			IconID = "assignment_protect";
			UpdateImageKey = "bodyguard";
			TutorialLock = TutorialLock.IntrigueAssignments;
		}

		public override void AppendEffectDescription(LazyText text, TextContext context)
		{
			text.Append("Penalty to the effectiveness of any enemy Assassinate attempts on a chosen house member");
		}

		public override void AppendUnassignedFilteredAI(House house, IList<Assignment> list)
		{
			// AI gets one candidate for every living member, with no enabled check here, unlike
			// the player path.
			for (int i = 0; i < house.LivingMemberList.Count; i++)
				list.Add(ProtectAssignment.Get(Game, this, house, house.LivingMemberList[i]));
		}

		public override void AppendUnassignedPlayer(Entity target, IList<Assignment> list)
		{
			Character targetCharacter = target as Character;
			// Non-characters, characters outside the player house and disabled characters add
			// nothing.
			if (targetCharacter != null && targetCharacter.House.IsPlayerHouse() && targetCharacter.IsEnabled)
				list.Add(ProtectAssignment.Get(Game, this, Game.PlayerHouse, targetCharacter));
		}

		public override ICharacterAction GetAssigneeDrivenPlayerAction(Character assignee)
		{
			return new ProtectAssigneeAction(Game, this, assignee);
		}

		private class ProtectAssigneeAction : AssigneePlayerActionOnCharacter<ProtectAssignmentFactory>
		{
			public ProtectAssigneeAction(Game game, ProtectAssignmentFactory factory, Character assignee) : base(game, factory, assignee) { }

			protected override AssignmentOnCharacter GetAssignment(Character targetCharacter)
			{
				// Always builds the assignment for the player house.
				return ProtectAssignment.Get(Game, Factory, Game.PlayerHouse, targetCharacter);
			}
		}
	}
}
