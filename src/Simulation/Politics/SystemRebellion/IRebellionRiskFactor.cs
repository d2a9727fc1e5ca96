/*
 * One factor in a star system's rebellion risk: whether it applies, a pure probability, and shown
 * reason and description texts.
 */
using JetBrains.Annotations;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.SystemRebellion
{
    internal interface IRebellionRiskFactor
    {
        /// <summary>
        /// IsValid is the only member not marked Pure, and both text getters may return null.
        /// </summary>
        bool IsValid([NotNull] StarSystem starSystem);

        [Pure]
        float GetProbability([NotNull] StarSystem starSystem);

        [Pure, CanBeNull]
        LazyText GetShownReason([NotNull] StarSystem starSystem);

        [Pure, CanBeNull]
        LazyText GetDescription([NotNull] StarSystem starSystem);
    }
}
