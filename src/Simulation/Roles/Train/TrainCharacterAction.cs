/*
 * A character action in which the actor assigns training to a target house member, and the
 * non-player case is grouped as "Subject". When it runs, the action refunds its own cost and asks
 * the training assignment factory to choose an assignment. If one is chosen, it is wrapped in an
 * AssignmentPlayerAction, which pays its own cost and then runs.
 */
using System;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Simulation.TaskAssignment;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.Roles.Train
{
	internal class TrainCharacterAction : CharacterActionOnTargetCharacter
	{
		private readonly RolesDom RolesDom;

		public override string Name { get { return "Roles.Train.SelectSkillAction"; } }

		public override Cost Cost { get { return AssignmentDom.BaseInitialCost; } }

		public TrainCharacterAction(Game game, Character actor, Character targetCharacter)
			: base(game, actor, targetCharacter)
		{
			RolesDom = Game.Domains.Get<RolesDom>();
		}

		public override string GetCategory(Entity context)
		{
			// Any context that is a non-player character is listed under "Subject". Every other
			// context uses the base category.
			if (context is Character && !((Character)context).IsPlayerCharacter())
			{
				return "Subject";
			}
			return base.GetCategory(context);
		}

		public override LazyText GetDescription(bool forceVisibility)
		{
			var desc = LazyText.Get("Task a member of your house with this assignment. ");
			desc.Append("While it is ongoing:");
			desc.Append(Environment.NewLine + Environment.NewLine, "<indent=4em>");
			desc.Append("Increase in one of ", TargetCharacter, "'s skills per turn");
			desc.Append("</indent>" + Environment.NewLine);
			desc.Append(Environment.NewLine + "The exact effect will be identified when you select the house member and skill");
			return desc;
		}

		public override void Do()
		{
			// Refunding first means the only cost charged is the one the assignment action pays
			// below. If no assignment is chosen, the actor ends up paying nothing.
			Cost.Refund(Actor);

			var assignment = RolesDom.TrainAssignmentFactory.ChooseRolePlayer(TargetCharacter);
			if (assignment == null)
				return;
			var assignmentActor = new AssignmentPlayerAction(Game, assignment);
			assignmentActor.Cost.Pay(assignmentActor.Actor);
			assignmentActor.Do();
		}
	}
}
