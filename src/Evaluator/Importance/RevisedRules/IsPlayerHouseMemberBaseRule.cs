/*
 * Rates every member of the player's house High, with a fixed reason text. Applicability depends
 * only on whether the character's house is the player's house.
 */
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Evaluator.Importance.RevisedRules
{
    internal class IsPlayerHouseMemberBaseRule : IImportanceBase
    {
        public bool IsApplicable(Character character)
        {
            return character.House.IsPlayerHouse();
        }

        public ImportanceLevel GetImportance(Character character)
        {
            return ImportanceLevel.High;
        }

        public void AppendReason(LazyText text, Character character)
        {
            text.Append(Parameters.GetString("ImportanceRule.IsPlayerHouseMember"));
            return;
        }
    }
}
