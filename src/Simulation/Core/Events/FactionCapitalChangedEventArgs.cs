/*
 * Immutable payload for a faction moving its capital from one system to another. The fields are
 * readonly and the type is not pooled, so each publish needs a new instance.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.Core.Events
{
    class FactionCapitalChangedEventArgs
    {
        public readonly Faction Faction;
        public readonly StarSystem PrevCapitalSystem;
        public readonly StarSystem NewCapitalSystem;
        public FactionCapitalChangedEventArgs(Faction faction, StarSystem prevCapitalSystem, StarSystem newCapitalSystem)
        {
            Faction = faction;
            PrevCapitalSystem = prevCapitalSystem;
            NewCapitalSystem = newCapitalSystem;
        }
    }
}
