/*
 * Immutable payload for a house moving its home system. The fields are readonly and set only by
 * the constructor.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.Core.Events
{
    class HouseHomeSystemChangedEventArgs
    {
        public readonly House House;
        public readonly StarSystem PrevHomeSystem;
        public readonly StarSystem NewHomeSystem;
        public HouseHomeSystemChangedEventArgs(House house, StarSystem prevHomeSystem, StarSystem newHomeSystem)
        {
            House = house;
            PrevHomeSystem = prevHomeSystem;
            NewHomeSystem = newHomeSystem;
        }
    }
}
