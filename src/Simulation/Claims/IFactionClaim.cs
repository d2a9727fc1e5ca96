/*
 * Exposes the faction making a claim, which may be null.
 */
using JetBrains.Annotations;

namespace Telmetra.StarDynasties.Engine.Simulation.Claims
{
    internal interface IFactionClaim
    {
        [PublicAPI]
        [CanBeNull]
        Faction ClaimingFaction { get; }
    }
}
