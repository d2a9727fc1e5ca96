/*
 * Rates a character's importance: IsApplicable and GetImportance are both pure reads for that
 * character, and AppendReason writes an explanation into LazyText.
 */
using JetBrains.Annotations;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Evaluator.Importance
{
    internal interface IImportanceBase
    {
        [Pure]
        bool IsApplicable(Character character);

        [Pure]
        ImportanceLevel GetImportance(Character character);

        [CanBeNull]
        void AppendReason(LazyText text, Character character);
    }
}
