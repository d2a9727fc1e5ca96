/*
 * The circumstances of giving something: as a gift, in trade, or forced; Gift is the default.
 */
using JetBrains.Annotations;

namespace Telmetra.StarDynasties.Engine.Simulation
{
    internal enum GiveContext
    {
        [UsedImplicitly]
        Gift,

        [UsedImplicitly]
        Trade,

        [UsedImplicitly]
        Forced
    }
}
