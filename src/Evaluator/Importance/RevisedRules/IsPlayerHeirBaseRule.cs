/*
 * Rates a character Highest when any ruling house in its inheritance heir list is the player's
 * house.
 */
using Telmetra.StarDynasties.Engine.Simulation.Inheritance.Components;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Evaluator.Importance.RevisedRules
{
    internal class IsPlayerHeirBaseRule : IImportanceBase
    {
        public bool IsApplicable(Character character)
        {
            var inheritance = character.Get<CharacterInheritance>();
            if (inheritance != null)
            {
                // Returns at the first player house found. A character without a
                // CharacterInheritance component, or with an empty heir list, is not applicable.
                for (var i = 0; i < inheritance.RulingHouseWhereHeirList.Count; i++)
                {
                    if (inheritance.RulingHouseWhereHeirList[i].IsPlayerHouse())
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        public ImportanceLevel GetImportance(Character character)
        {
            return ImportanceLevel.Highest;
        }

        public void AppendReason(LazyText text, Character character)
        {
            text.Append(Parameters.GetString("ImportanceRule.IsPlayerHeir"));
            return;
        }

    }
}
