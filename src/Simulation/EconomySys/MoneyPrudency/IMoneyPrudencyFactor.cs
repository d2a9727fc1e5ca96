/*
 * A pure factor giving a change in prudency points for a non-null character.
 */
using JetBrains.Annotations;

namespace Telmetra.StarDynasties.Engine.Simulation.EconomySys.MoneyPrudency
{
    internal interface IMoneyPrudencyFactor
    {
        [Pure]
        float GetPrudencyPointDelta([NotNull] Character character);
    }
}
