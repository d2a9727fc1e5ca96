/*
 * Three opinion categories: personal, honour and respect; Personal is the default.
 */
using JetBrains.Annotations;

namespace Telmetra.StarDynasties.Engine.Simulation.OpinionSys
{
    internal enum OpinionCategory
    {
        [UsedImplicitly]Personal,
        [UsedImplicitly]Honour,
        [UsedImplicitly]Respect
    }
}
