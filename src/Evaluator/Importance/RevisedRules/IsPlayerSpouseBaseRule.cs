/*
 * Rates a character Highest when the last entry in its SpouseList is the player character. Earlier
 * entries are not checked, and an empty list never matches.
 */
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Evaluator.Importance.RevisedRules
{
    internal class IsPlayerSpouseBaseRule : IImportanceBase
    {
        public bool IsApplicable(Character character)
        {
            var spouse = character.SpouseList.Count == 0 ? null : character.SpouseList[character.SpouseList.Count - 1];
            return spouse != null && spouse.IsPlayerCharacter();
        }

        public ImportanceLevel GetImportance(Character character)
        {
            return ImportanceLevel.Highest;
        }

        public void AppendReason(LazyText text, Character character)
        {
            text.Append(Parameters.GetString("ImportanceRule.IsPlayerSpouse"));
            return;
        }
    }
}
