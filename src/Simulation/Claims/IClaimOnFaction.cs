/*
 * Exposes the faction a claim targets, which may be null.
 */
using JetBrains.Annotations;

namespace Telmetra.StarDynasties.Engine.Simulation.Claims
{
    internal interface IClaimOnFaction
    {
        [CanBeNull]
        Faction ClaimedFaction { get; }
    }
}
