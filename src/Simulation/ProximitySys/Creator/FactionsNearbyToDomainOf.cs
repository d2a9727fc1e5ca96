
/*
 * Specializes FactionsNearbyTo for a House and adds no members.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.ProximitySys.Creator
{
    class FactionsNearbyToDomainOf : FactionsNearbyTo<House>
    {
    }
}
