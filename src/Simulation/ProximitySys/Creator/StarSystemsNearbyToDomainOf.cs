
/*
 * Specializes StarSystemsNearbyTo for a House and adds no members.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.ProximitySys.Creator
{
    class StarSystemsNearbyToDomainOf : StarSystemsNearbyTo<House>
    {
    }
}
