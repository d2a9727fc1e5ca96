/*
 * Factory for medical care assignments, set up under the Technology house role. It offers
 * candidate assignments to AI houses and to the player, and provides a player action that starts
 * from the assignee. Every assignment it creates comes from MedicalCareAssignment.Get with this
 * factory passed in.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Configuration;
using Telmetra.StarDynasties.Engine.RevisedTutorial;
using Telmetra.StarDynasties.Engine.Simulation.Roles;
using Telmetra.StarDynasties.Engine.Simulation.TaskAssignment;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.HealthSys
{
	internal class MedicalCareAssignmentFactory : AssignmentOnCharacterFactory
	{
		public MedicalCareAssignmentFactory(Game game) :
			base(game, "Health.MedicalCareAssignmentFactory", HouseRole.Technology, typeof(MedicalCareAssignment), "Health.MedicalCareAssignment.Title.Character")
		{
			// Display keys and the tutorial lock for this assignment type.
			IconID = "assignment_medical";
			UpdateImageKey = "medicalcare";
			TutorialLock = TutorialLock.MedicalCareAssignment;
		}

		public override void
		AppendEffectDescription(LazyText text, TextContext context)
		{
			text.Append("Choose another character. If they are ill, their chances of getting better are improved. Otherwise, their chances of becoming ill are lowered. If they are female, their chances of becoming pregnant and carrying it successfully to term are improved.");
		}

		public override void
		AppendUnassignedFilteredAI(House house, IList<Assignment> list)
		{
			// Adds one candidate per living member with no filtering here, so the house head
			// itself is also offered as a target.
			for(int i = 0; i < house.LivingMemberList.Count; i++)
			{
				list.Add(MedicalCareAssignment.Get(Game, this, house, house.LivingMemberList[i]));
			}
		}

		public override void
		AppendUnassignedPlayer(Entity target, IList<Assignment> list)
		{
			Character character = target as Character;
			// Only enabled characters of the player house qualify; the assignment is bound to
			// Game.PlayerHouse, not to the house read from the character.
			if(character != null &&
				character.IsEnabled &&
				character.House.IsPlayerHouse())
			{
				list.Add(MedicalCareAssignment.Get(Game, this, Game.PlayerHouse, character));
			}
		}

		/// <summary>
		/// Player action that starts from the chosen assignee and builds an assignment for the
		/// player house once a target character is picked.
		/// </summary>
		private class MedicalCareAssigneeAction :
			AssigneePlayerActionOnCharacter<MedicalCareAssignmentFactory>
		{
			public
			MedicalCareAssigneeAction(Game game, MedicalCareAssignmentFactory factory, Character assignee) : base(game, factory, assignee)
			{
			}

			protected override AssignmentOnCharacter
			GetAssignment(Character targetCharacter)
			{
				return MedicalCareAssignment.Get(Game, Factory, Game.PlayerHouse, targetCharacter);
			}
		}

		public override ICharacterAction
		GetAssigneeDrivenPlayerAction(Character assignee)
		{
			// Creates a new action object on each call, unlike the pooled assignments.
			return new MedicalCareAssigneeAction(Game, this, assignee);
		}
	}
}
