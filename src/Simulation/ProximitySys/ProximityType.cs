/*
 * Proximity kinds listed from SameSystem first to Far last, so Far has the highest ordinal, 5.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.ProximitySys
{
    internal enum ProximityType
    {
        SameSystem,
        SameFaction,
        NearbyToFaction,
        SameLeague,
        NearbyToLeague,
        Far
    }
}
