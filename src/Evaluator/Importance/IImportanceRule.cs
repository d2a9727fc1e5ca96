/*
 * Gives an integer importance modifier for a character, optionally ignoring the user's preference,
 * and can append its reason as text.
 */
using JetBrains.Annotations;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Evaluator.Importance
{
    internal interface IImportanceRule
    {
        [Pure]
        int GetModifier(Character character, bool ignoreUserPreference);

        [CanBeNull]
        void AppendReason(LazyText text, Character character);
    }
}
