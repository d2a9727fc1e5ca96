/*
 * Importance thresholds listed PlayerOnly first, then Highest down to Lowest, so ordinals run 0 to
 * 5 in the opposite direction from ImportanceLevel; an integer cast between them does not match
 * names, for example Highest is 1 here but 4 there.
 */
using System.Reflection;
using JetBrains.Annotations;

namespace Telmetra.StarDynasties.Engine.Evaluator
{
    [Obfuscation(Exclude = true)]
    internal enum MinimumImportance
    {
        [UsedImplicitly]
        PlayerOnly,

        [UsedImplicitly]
        Highest,

        [UsedImplicitly]
        High,

        [UsedImplicitly]
        Medium,

        [UsedImplicitly]
        Low,

        [UsedImplicitly]
        Lowest
    }
}
