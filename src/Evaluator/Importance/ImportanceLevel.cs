/*
 * Five importance levels with explicit values 0 to 4, so an integer cast keeps their order from
 * Lowest up to Highest.
 */
using System.Reflection;
using JetBrains.Annotations;

namespace Telmetra.StarDynasties.Engine.Evaluator.Importance
{
    [Obfuscation(Exclude = true)]
    internal enum ImportanceLevel
    {
        /// <summary>
        /// UsedImplicitly stops the analyzer from reporting members that code never names directly.
        /// </summary>
        [UsedImplicitly]
        Lowest = 0,

        [UsedImplicitly]
        Low = 1,

        [UsedImplicitly]
        Medium = 2,

        [UsedImplicitly]
        High = 3,

        [UsedImplicitly]
        Highest = 4
    }
}
