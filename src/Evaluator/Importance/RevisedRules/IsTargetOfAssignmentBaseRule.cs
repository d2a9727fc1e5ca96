/*
 * Rates a character High when any active assignment of the player's house lists it among the
 * characters it marks as important. The player character is never applicable.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Simulation.TaskAssignment;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Evaluator.Importance.RevisedRules
{
    internal class IsTargetOfAssignmentBaseRule : IImportanceBase
    {
        private readonly Game Game;
        /// <summary>
        /// A scratch list that is cleared and refilled from every active assignment on each
        /// IsApplicable call, so the answer reflects the assignments at that moment.
        /// </summary>
        private readonly List<Character> TargetCharacterList = new List<Character>();

        public IsTargetOfAssignmentBaseRule(Game game)
        {
            Game = game;
        }

        public bool IsApplicable(Character character)
        {
            if (character.IsPlayerCharacter())
            {
                return false;
            }

            var houseAssignment = Game.PlayerHouse.Get<HouseAssignment>();
            // If the player's house has no HouseAssignment component, no character is a target.
            if (houseAssignment != null)
            {
                TargetCharacterList.Clear();
                for (var i = 0; i < houseAssignment.ActiveAssignmentList.Count; i++)
                {
                    houseAssignment.ActiveAssignmentList[i].AppendCharactersIndicatedImportant(TargetCharacterList);
                }

                if (TargetCharacterList.Contains(character))
                {
                    return true;
                }
            }

            return false;
        }

        public ImportanceLevel GetImportance(Character character)
        {
            return ImportanceLevel.High;
        }

        public void AppendReason(LazyText text, Character character)
        {
            text.Append(Parameters.GetString("ImportanceRule.IsTargetOfAssignment"));
            return;
        }
    }
}
