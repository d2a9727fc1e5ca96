/*
 * Lets the player stop a current assignment held by one of their house's characters. The factory
 * offers the action only for characters in the player house that have a current assignment, and
 * the action is always built with the player character as its actor. The description is assembled
 * from parsed text keys. It adds a note when the assignee is still moving and away from the home
 * system. It also adds a refund line showing half of the money cost when the assignment has not
 * become ongoing. Performing the action calls Stop(false) on the assignment.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.RevisedTutorial;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.TaskAssignment
{
    internal class StopAssignmentPlayerAction : CharacterAction
    {
        readonly Assignment Assignment;

        public override string Name
        {
            get { return "Assignment.StopAction"; }
        }

        public StopAssignmentPlayerAction(Game game, Assignment assignment)
            : base(game, game.PlayerCharacter)
        {
            this.Assignment = assignment;
            // Ties the action to the tutorial lock used for moving and stopping assignments.
            this.TutorialLock = TutorialLock.AssignmentMoveAndStop;
        }

        public override string[] GetHierarchy()
        {
            // The menu path under which the action is grouped.
            return new string[2] { "House Management", "Current Assignments" };
        }

        protected override Dictionary<string, object> GetTextParameterDictionary()
        {
            Dictionary<string, object> parameters = base.GetTextParameterDictionary();
            // Exposes the assignment and its assignee to the action's text scripts.
            parameters["Assignment"] = this.Assignment;
            parameters["Assignee"] = this.Assignment.Assignee;
            return parameters;
        }

        public override LazyText GetDescription(bool forceVisibility)
        {
            using (PooledDictionary<string, object> caseParameters = PooledDictionary<string, object>.Get())
            {
                caseParameters["Assignment"] = this.Assignment;
                caseParameters["Assignee"] = this.Assignment.Assignee;

                // The base description comes first, and the optional parts are appended after it
                // in a fixed order.
                LazyText title = Game.ParsingManager.AppendParsedTextByKey("Assignment.StopAction.Description", caseParameters);

                // Appended only while the assignee is in transit and not already in the house's
                // home system.
                if (Assignment.AssigneeLocation == AssigneeLocation.Moving && Assignment.Assignee.Location != Assignment.House.HomeSystem)
                {
                    title.Append(Game.ParsingManager.AppendParsedTextByKey("Assignment.StopAction.Description.Returned", caseParameters));
                }

                // The refund line applies only to assignments that have not become ongoing, and
                // only when the cost includes money.
                if (!Assignment.IsOngoing)
                {
                    Cost refund = Assignment.GetCost();
                    if (refund.Money != 0)
                    {
                        // The shown refund is half the money cost. For example, a cost of 200
                        // money is displayed as 100.
                        Cost displayRefund = new Cost(0, (refund.Money) * .5f);
                        caseParameters["Amount"] = displayRefund;
                        title.Append(Game.ParsingManager.AppendParsedTextByKey("Assignment.StopAction.Description.Refund", caseParameters));
                    }
                }

                return title;
            }
        }

        public override void Do()
        {
            // Stopping is left entirely to Assignment.Stop.
            Assignment.Stop(false);
        }
    }

    internal class StopAssignmentPlayerActionFactory : PlayerActionFactory
    {
        public StopAssignmentPlayerActionFactory(Game game) : base(game)
        {
        }

        public override IEnumerable<ICharacterAction> GetActions(Character character)
        {
            // Characters outside the player house never get this action.
            if (character.House.IsPlayerHouse())
            {
                CharacterAssignment assignment = character.Get<CharacterAssignment>();
                // The action is offered only when the CharacterAssignment component exists and has
                // a current assignment.
                if(assignment != null && assignment.CurrentAssignment != null)
                    yield return new StopAssignmentPlayerAction(Game, assignment.CurrentAssignment);
            }
        }
    }

}
