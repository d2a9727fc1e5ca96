/*
 * Produces one explanation line for a house's score in a role, returned as an untyped object.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.Roles
{
    internal interface IHouseRoleExplanationLine
    {
        object GetLine(House house,  HouseRole role, float score );
    }
}
