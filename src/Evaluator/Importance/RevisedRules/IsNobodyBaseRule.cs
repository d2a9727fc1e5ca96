/*
 * Fallback rule that applies to every character, rates it Lowest and appends a fixed reason text.
 */
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Evaluator.Importance.RevisedRules
{
    internal class IsNobodyBaseRule : IImportanceBase
    {
        public bool IsApplicable(Character character)
        {
            return true;
        }

        public ImportanceLevel GetImportance(Character character)
        {
            return ImportanceLevel.Lowest;
        }

        public void AppendReason(LazyText text, Character character)
        {
            text.Append(Parameters.GetString("ImportanceRule.IsNobody"));
            return;
        }
    }
}
