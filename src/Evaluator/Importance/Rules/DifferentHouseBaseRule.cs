using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Evaluator.Importance.Rules
{
    /// <summary>
    /// Applies to members of houses other than the player's and gives Lowest; sub rules such as
    /// the diplomat rule raise these characters from there.
    /// </summary>
    internal class DifferentHouseBaseRule : IImportanceBase
    {
        public bool IsApplicable(Character character)
        {
            return character.House != null && !character.House.IsPlayerHouse();
        }

        public ImportanceLevel GetImportance(Character character)
        {
            return ImportanceLevel.Lowest;
        }

        public void AppendReason(LazyText text, Character character)
        {
            text.Append(Parameters.GetString("ImportanceRule.IsNobody"));
        }
    }
}
