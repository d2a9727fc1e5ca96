/*
 * Creates training assignments for the AI and for the player. The AI list holds one candidate per
 * adult living member and role whose skill is below the maximum. The player list holds one
 * candidate per role for an enabled member of the player house. Player actions offer a training
 * action for adult members of the player house with fewer than five active trainings. The
 * assignee-driven action calls ChooseRolePlayer, which shows a skill decision and returns the
 * picked assignment.
 */
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Roles;
using Telmetra.StarDynasties.Engine.Roles.Actions;
using Telmetra.StarDynasties.Engine.Simulation.Roles.Train;
using Telmetra.StarDynasties.Engine.Simulation.TaskAssignment;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.Roles
{
	class TrainAssignmentFactory : AssignmentOnCharacterFactory
	{
        /// <summary>
        /// Instead of building an assignment directly, this action asks the player to choose the
        /// skill through ChooseRolePlayer.
        /// </summary>
        private class TrainAssigneeAction : AssigneePlayerActionOnCharacter<TrainAssignmentFactory>
        {
            public TrainAssigneeAction(Game game, TrainAssignmentFactory factory, Character assignee)
                : base(game, factory, assignee)
            {
            }

            protected override AssignmentOnCharacter GetAssignment(Character targetCharacter)
            {
                return Factory.ChooseRolePlayer(targetCharacter);
            }
        }

		private readonly RolesDom RolesDom;

		/// <summary>
		/// The factory is registered under the Technology role. It is location sensitive with a
		/// variable location, and a character cannot be assigned to train themselves.
		/// </summary>
		public TrainAssignmentFactory(Game game)
			: base(game, "Roles.TrainAssignmentFactory", HouseRole.Technology, typeof(TrainAssignment), "Roles.TrainAssignmentFactory.AssigneeAction.Title")
		{
			IsLocationSensitive = true;
			IsVariableLocation = true;
			CanTargetBeAssignee = false;
			IconID = "assignment_train";
			RolesDom = Game.Domains.Get<RolesDom>();
		}

		public override void AppendEffectDescription(LazyText text, TextContext context)
		{
			text.Append("A chosen character will be trained in the skill of your choice, increasing it per turn");
		}

		/// <summary>
		/// For example, three adults and four roles, with one skill already at maximum, give eleven
		/// candidates; children are skipped entirely.
		/// </summary>
		public override void AppendUnassignedFilteredAI(House house, IList<Assignment> list)
		{
			var roles = RolesDom.GetRoles();
            for (var i = 0; i < house.LivingMemberList.Count; i++)
			{
				var character = house.LivingMemberList[i];
				if (!character.IsAdult())
					continue;
                for (var j = 0; j < roles.Count; j++)
                {
                    if (house.LivingMemberList[i].Get<CharacterRoles>().GetSkillLevel(roles[j]) < CharacterRoles.MaxSkillLevel)
						list.Add(TrainAssignment.Get(Game, this, house, character, roles[j]));
                }
			}
        }

		/// <summary>
		/// Unlike the AI list, maxed skills are not filtered out here. Candidates are always built
		/// for Game.PlayerHouse.
		/// </summary>
		public override void AppendUnassignedPlayer(DomainComponentModel.Entity target, IList<Assignment> list)
		{
            var character = target as Character;
            if (character.House != null && character.House.IsPlayerHouse() && character.IsEnabled)
            {
                var skills = RolesDom.GetRoles();
                for (var i = 0; i < skills.Count; i++)
                    list.Add(TrainAssignment.Get(Game, this, Game.PlayerHouse, character, skills[i]));
            }
		}

		public override ICharacterAction GetAssigneeDrivenPlayerAction(Character assignee)
		{
			return new TrainAssigneeAction(Game, this, assignee);
		}
        
        /// <summary>
        /// The action is offered only while fewer than five active TrainAssignments target this
        /// character. For example, four active trainings still allow the action and five do not.
        /// </summary>
        public override void AppendPlayerActions(DomainComponentModel.Entity target, IList<ICharacterAction> list)
        {
            var character = target as Character;
            if (Game.PlayerHouse.LivingMemberList.Contains(character) && character.IsAdult())
            {
                var count = 0;
                var houseAssignment = Game.PlayerHouse.Get<Simulation.TaskAssignment.HouseAssignment>();
                for (var i = 0; i < houseAssignment.ActiveAssignmentList.Count; i++)
                {
                    var assignment = houseAssignment.ActiveAssignmentList[i] as TrainAssignment;
                    if (assignment != null && assignment.TargetCharacter == character)
                        ++count;
                }
                if (count < (5))
					list.Add(new Simulation.Roles.Train.TrainCharacterAction(Game, Game.PlayerCharacter, character));
            }
        }
        
        /// <summary>
        /// Opens an update for the target and builds one decision choice per role. Valid
        /// assignments become selectable choices whose callback stores that assignment. Assignments
        /// that are invalid but shown become disabled choices carrying their reason. Roles with any
        /// other validity result get no choice. The method returns the stored assignment, which
        /// stays null unless a valid choice's callback runs.
        /// </summary>
        public TrainAssignment ChooseRolePlayer(Character targetCharacter)
		{
			TrainAssignment selectedAssignment = null;
			var houseAssignment = Game.PlayerHouse.Get<TaskAssignment.HouseAssignment>();

			var roles = RolesDom.GetRoles();

			using (var refunds = PooledList<TrainAssignment>.Get(roles.Count))
			{
				var update = Game.Events.OpenUpdate("Roles.Train.SelectSkillDecisionUpdate", Evaluator.ContextWhileOpen.Normal, Evaluator.StoryAbstraction.TightDependent);
				update.SetLocation(targetCharacter.Location);
				update.AddRelatedCharacter(targetCharacter, "TargetCharacter");

				var decision = new Decision(Game.PlayerCharacter);

				for (var i = 0; i < roles.Count; i++)
				{
					var role = roles[i];
					// Assignments are built through RolesDom.TrainAssignmentFactory rather than
					// this instance.
					var assignment = TrainAssignment.Get(Game, RolesDom.TrainAssignmentFactory, Game.PlayerHouse, targetCharacter, roles[i]);
					var invalidReason = LazyText.Get();
					var assignmentValid = assignment.IsValid(invalidReason);
					if (assignmentValid == VisibleValidity.Valid)
					{
						// The assignment variable is declared inside the loop, so each choice's
						// callback captures its own assignment.
						decision.AddChoice(new DecisionChoice(Game, "Roles.Train.SelectSkillChoice", () => selectedAssignment = assignment,
							new DecisionChoice.Config
							{
								ParameterDictionary = new Dictionary<string, object>
								{
									{ "Role", role },
									{ "RoleIcon", RolesDom.GetIconAsTextElement(role) },
								}
							}));
						// A valid choice shows no reason, so its text is disposed. An invalid
						// choice passes its reason into the choice parameters instead.
						invalidReason.Dispose();
					}
					else if (assignmentValid == VisibleValidity.InvalidShow)
					{
						decision.AddChoice(new DecisionChoice(Game, "Roles.Train.SelectSkillInvalidChoice", null,
							new DecisionChoice.Config
							{
								IsDisabled = true,
								ParameterDictionary = new Dictionary<string, object>
								{
									{ "Role", role },
									{ "RoleIcon", RolesDom.GetIconAsTextElement(role) },
									{ "InvalidReason", invalidReason },
								}
							}));
					}
				}

				Game.Events.CloseAsDecision(update, decision);

				for (int i = 0; i < refunds.Count; i++)
				{
					if (refunds[i] != selectedAssignment)
						refunds[i].Dispose();
				}
			}

			return selectedAssignment;
		}
    }
}
