/*
 * Reports the states of an entity at a given time by dispatching on the entity's runtime type. The
 * public Get tests for Character, House, StarSystem, Faction and League in that order and calls
 * the matching protected overload. An entity of any other type yields an empty sequence. Every
 * overload here returns nothing, so a subclass overrides only the kinds it reports on.
 */
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using League = Telmetra.StarDynasties.Engine.Data.Entities.League;

namespace Telmetra.StarDynasties.Engine.Simulation.States
{
    internal class EntityStateChecker : IEntityStateChecker
    {
        /// <summary>
        /// Exposed to subclasses so their overloads can reach the game's domains.
        /// </summary>
        protected Game Game { get; private set; }

        public EntityStateChecker(Game game)
        {
            Game = game;
        }

        /// <summary>
        /// The first successful cast wins, so the order of these tests decides which overload
        /// handles an entity.
        /// </summary>
        public virtual IEnumerable<IEntityState> Get(Entity entity, WorldTime atTime)
        {
            var c = entity as Character;

            if (c != null)
                return Get(c, atTime);

            var h = entity as House;

            if (h != null)
                return Get(h, atTime);

            var s = entity as StarSystem;

            if (s != null)
                return Get(s, atTime);

            var f = entity as Faction;

            if (f != null)
                return Get(f, atTime);

            var l = entity as League;

            if (l != null)
                return Get(l, atTime);

            return Enumerable.Empty<IEntityState>();
        }

        protected virtual IEnumerable<IEntityState> Get(Character character, WorldTime atTime)
        {
            return Enumerable.Empty<IEntityState>();
        }

        protected virtual IEnumerable<IEntityState> Get(House house, WorldTime atTime)
        {
            return Enumerable.Empty<IEntityState>();
        }

        protected virtual IEnumerable<IEntityState> Get(StarSystem starSystem, WorldTime atTime)
        {
            return Enumerable.Empty<IEntityState>();
        }

        protected virtual IEnumerable<IEntityState> Get(Faction faction, WorldTime atTime)
        {
            return Enumerable.Empty<IEntityState>();
        }

        protected virtual IEnumerable<IEntityState> Get(League league, WorldTime atTime)
        {
            return Enumerable.Empty<IEntityState>();
        }
    }
}
