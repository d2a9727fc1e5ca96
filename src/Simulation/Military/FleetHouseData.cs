/*
 * Holds a house's fleet role: the house and blamed character are fixed at construction, while the
 * commander can be reassigned.
 */
using Telmetra.StarDynasties.Engine.Data.Entities;

namespace Telmetra.StarDynasties.Engine.Simulation.Military
{
    internal class FleetHouseData
    {
        public Character Commander { get; set; }
        public House House { get; private set; }
        public Character BlamedCharacter { get; private set; }
        public FleetHouseData(House house, Character blamedCharacter = null)
        {
            House = house;
            BlamedCharacter = blamedCharacter;
        }
    }
}
