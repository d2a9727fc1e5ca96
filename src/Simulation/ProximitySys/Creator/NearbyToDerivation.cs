/*
 * A family of derivations that list the factions, star systems or leagues nearby to a star system,
 * faction or league. The generic base reads the object entity's IProximityChecker component and
 * passes it to DeriveSpecific. Each of the three middle classes picks one of the checker's lists
 * to add. The empty concrete classes only fix the object type, which gives nine combinations. An
 * entity without a checker component derives nothing.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Context.Elements;
using Telmetra.StarDynasties.Engine.DomainComponentModel;

namespace Telmetra.StarDynasties.Engine.Simulation.ProximitySys.Creator
{
    abstract class NearbyToDerivation<TNearbyEntity, TObjectEntity> : Derivation<TNearbyEntity, TObjectEntity>
        where TNearbyEntity : Entity
        where TObjectEntity : Entity
    {
        public NearbyToDerivation()
        {
            HelpInfo =
@"Two star systems are 'nearby' if there is a path between them that is less than 
or equal to three hops in length and does not pass through any other populated system";
        }

        protected override void Derive(TObjectEntity entity)
        {
            // When the entity has no IProximityChecker attached, DeriveSpecific is not called and
            // the result stays empty.
            var proximityChecker = entity.Get<IProximityChecker>();
            if (proximityChecker != null)
            {
                DeriveSpecific(proximityChecker);
            }
        }

        /// <summary>
        /// Subclasses choose which of the checker's nearby lists becomes the derived set.
        /// </summary>
        protected abstract void DeriveSpecific(IProximityChecker checker);

        protected override string GetLogicalMultiplesScriptPrefix()
        {
            // The prefix is built from the nearby type's name. For Faction it gives "the Factions
            // nearby to ", for StarSystem "the StarSystems nearby to ", and for League "the
            // Leagues nearby to ".
            return "the " + typeof (TNearbyEntity).Name + "s nearby to ";
        }
    }

    abstract class FactionsNearbyTo<TObjectEntity> : NearbyToDerivation<Faction, TObjectEntity>
        where TObjectEntity : Entity
    {
        protected override void DeriveSpecific(IProximityChecker checker)
        {
            AddDerived(checker.NearbyFactionList);
        }

        /// <summary>
        /// Being protected, the constructor can be called only through the concrete subclasses
        /// below.
        /// </summary>
        protected FactionsNearbyTo()
        {
        }
    }

    /// <summary>
    /// Empty on purpose: the closed generic type inherits all of its behaviour, and the class only
    /// names the star-system form.
    /// </summary>
    class FactionsNearbyToStarSystem : FactionsNearbyTo<StarSystem>
    {

    }

    class FactionsNearbyToFaction : FactionsNearbyTo<Faction>
    {

    }

    class FactionsNearbyToLeague : FactionsNearbyTo<Data.Entities.League>
    {

    }

    abstract class StarSystemsNearbyTo<TObjectEntity> : NearbyToDerivation<StarSystem, TObjectEntity>
        where TObjectEntity : Entity
    {
        protected override void DeriveSpecific(IProximityChecker checker)
        {
            AddDerived(checker.NearbySystemList);
        }

        protected StarSystemsNearbyTo()
        {
        }
    }

    class StarSystemsNearbyToStarSystem : StarSystemsNearbyTo<StarSystem>
    {

    }

    class StarSystemsNearbyToFaction : StarSystemsNearbyTo<Faction>
    {

    }

    class StarSystemsNearbyToLeague : StarSystemsNearbyTo<Data.Entities.League>
    {

    }

    abstract class LeaguesNearbyTo<TObjectEntity> : NearbyToDerivation<Data.Entities.League, TObjectEntity>
        where TObjectEntity : Entity
    {
        protected override void DeriveSpecific(IProximityChecker checker)
        {
            AddDerived(checker.NearbyLeagueList);
        }

        protected LeaguesNearbyTo()
        {
        }
    }

    class LeaguesNearbyToStarSystem : LeaguesNearbyTo<StarSystem>
    {

    }

    class LeaguesNearbyToFaction : LeaguesNearbyTo<Faction>
    {

    }

    class LeaguesNearbyToLeague : LeaguesNearbyTo<Data.Entities.League>
    {

    }
}
