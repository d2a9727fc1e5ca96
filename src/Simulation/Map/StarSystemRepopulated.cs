/*
 * Declares the star-system repopulation event type and its argument, which holds a system and a
 * faction in read-only fields that the constructor sets once.
 */
using Telmetra.StarDynasties.Engine.Configuration;
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.DomainComponentModel;

namespace Telmetra.StarDynasties.Engine.Simulation.Map {
    [AttachOnCreate(typeof(StarSystem), false)]
    internal class StarSystemRepopulatedEvent : EntityEvent<StarSystemRepopulatedArgs> { }
    internal class StarSystemRepopulatedArgs {
        public readonly StarSystem StarSystem;
        public readonly Faction Faction;
        public StarSystemRepopulatedArgs(StarSystem starSystem, Faction faction) {
            this.StarSystem = starSystem;
            this.Faction = faction;
        }
    }
}
