/*
 * Keeps a cached containing faction on every star system's StarSystemPolitics component. Start
 * subscribes to system-faction, faction-league and nearby-systems change events, then recomputes
 * every system. After that, each event recomputes only the systems whose result can depend on it.
 * Every recomputation goes through CalculateContainingFaction. It returns the system's own faction
 * if it has one, or else the faction of the uncontested closest populated nearby system within
 * range. The integrity check recomputes all systems and reports any cached value that differs from
 * a fresh calculation.
 */
using System;
using System.Linq;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Core.Events;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Components;
using Telmetra.StarDynasties.Engine.ProximitySys;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Text.Parsing;
using Telmetra.StarDynasties.Engine.Diagnostics;
using Telmetra.StarDynasties.Engine.Utility;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Simulation.ProximitySys.Events;
using Telmetra.StarDynasties.Engine.Memory.Collections;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics
{
    class SystemFactionContainment :
        IIntegrityChecker,
        IEntityEventSubscriber<SystemFactionChangedEventArgs>,
        IEntityEventSubscriber<FactionLeagueChangedEventArgs>,
        IEntityEventSubscriber<NearbySystemsOfSystemChangedEventArgs>
    {
        private readonly Game Game;

        public SystemFactionContainment(Game game)
        {
            this.Game = game;
        }

        void IIntegrityChecker.IntegrityCheck(IntegrityReport report)
        {
            // Recomputes every system's faction, so it only runs at Good level or above.
            if (report.IntegrityLevel >= IntegrityLevel.Good)
            {
                foreach (var system in this.Game.Galaxy.AllStarSystemList)
                {
                    // Compares the cached value with a fresh calculation; a mismatch is only
                    // reported, not corrected, and the second calculation just builds the message.
                    if (system.Get<StarSystemPolitics>().ContainingFaction != CalculateContainingFaction(system))
                    {
                        report.AddFailure("Cached containing faction for " + system + " is " + system.Get<StarSystemPolitics>().ContainingFaction + ", but it should be " + CalculateContainingFaction(system));
                    }
                }
            }
        }

        void IEntityEventSubscriber<SystemFactionChangedEventArgs>.HandleEvent(Entity entity, SystemFactionChangedEventArgs eventArgs)
        {
            // The changed system is recomputed along with its neighbours, because their results
            // read each nearby system's population and faction.
            UpdateContainingFaction(eventArgs.StarSystem);
            foreach (var nearby in eventArgs.StarSystem.Get<StarProximity>().NearbySystemList)
            {
                UpdateContainingFaction(nearby);
            }
        }

        void IEntityEventSubscriber<FactionLeagueChangedEventArgs>.HandleEvent(Entity entity, FactionLeagueChangedEventArgs eventArgs)
        {
            // a faction's league changes, it could mean the outer boundaries of that faction's colony have changed, so update
            // all systems that border them
            // (we don't bother following the chain because containment is determined by the distance, not the path of systems)

            using (var siblingList = PooledList<StarSystem>.Get(MapDom.NumSystems))
            {
                // Gathers each neighbour of each of the faction's systems once; the Contains check
                // stops a system that borders several faction systems from being recomputed twice.
                // The pooled list is sized for every system on the map and disposed when the using
                // block ends.
                for (int i = 0; i < eventArgs.Faction.SystemList.Count; ++i)
                {
                    var nearbySystemList = eventArgs.Faction.SystemList[i].Get<StarProximity>().NearbySystemList;
                    for (int j = 0; j < nearbySystemList.Count; ++j)
                    {
                        if (!siblingList.Contains(nearbySystemList[j]))
                        {
                            siblingList.Add(nearbySystemList[j]);
                        }
                    }
                }

                for (int i = 0; i < siblingList.Count; ++i)
                {
                    UpdateContainingFaction(siblingList[i]);
                }
            }
        }

        void IEntityEventSubscriber<NearbySystemsOfSystemChangedEventArgs>.HandleEvent(Entity entity, NearbySystemsOfSystemChangedEventArgs eventArgs)
        {
            // Only this system is recomputed, since its own result depends on its own nearby list.
            UpdateContainingFaction(eventArgs.StarSystem);
        }

        public void Start()
        {
            this.Game.Domains.Get<CoreDom>().EdgeChanges.SystemFactionChangedEvent.Subscribe(this);
            this.Game.Domains.Get<CoreDom>().EdgeChanges.FactionLeagueChangedEvent.Subscribe(this);
            this.Game.Domains.Get<ProximityDom>().NearbySystemsOfSystemChangedEvent.Subscribe(this);

            // force update everything initially
            foreach (var system in this.Game.Galaxy.AllStarSystemList)
            {
                UpdateContainingFaction(system);
            }
        }

        private void UpdateContainingFaction(StarSystem starSystem)
        {
            // Stores the result through SetContainingFaction, which is the cached value that
            // IntegrityCheck later compares against.
            starSystem.Get<StarSystemPolitics>().SetContainingFaction(CalculateContainingFaction(starSystem));
        }

        private Faction CalculateContainingFaction(StarSystem starSystem)
        {
            // An owned system is contained by its own faction, whatever its neighbours are.
            if (starSystem.Faction != null)
            {
                return starSystem.Faction;
            }
            // An unowned system outside colonized space never has a containing faction.
            if (!starSystem.IsInColonizedSpace)
            {
                return null;
            }

            // The scan keeps the populated neighbour with the smallest step distance. Distance
            // starts at int.MaxValue, so the first populated neighbour always takes the lead, and
            // if none is populated the final range check returns null.
            int distance = int.MaxValue;
            StarSystem source = null;
            Faction containingFaction = null;
            bool contested = false;
            var nearbySystemList = starSystem.Get<StarProximity>().NearbySystemList;
            for (int i = 0; i < nearbySystemList.Count; ++i)
            {
                var nearbySystem = nearbySystemList[i];
                if (nearbySystem.IsPopulated())
                {
                    int systemDistance = starSystem.GetStepDistance(nearbySystem);
                    if (systemDistance < distance)
                    {
                        distance = systemDistance;
                        source = nearbySystem;
                        containingFaction = nearbySystem.Faction;
                        // A strictly closer populated system clears any earlier contest.
                        contested = false;
                    }
                    else if (systemDistance == distance && containingFaction != nearbySystem.Faction)
                    {
                        // An equal distance with a different faction is resolved only inside a
                        // shared league. Example: A in F1 at 2 steps and B in F2 at 2 steps, where
                        // F1 has no league or F2's league differs, sets contested. The result is
                        // then null unless a strictly closer populated neighbour is found later.
                        var containingLeague = containingFaction.League;
                        var nearbyLeague = nearbySystem.GetLeague();
                        if (containingLeague == null || containingLeague != nearbyLeague)
                        {
                            contested = true;
                        }
                        else if (containingLeague != null && source.ID > nearbySystem.ID)
                        {
                            // within the same league, favor the lowest ID system
                            source = nearbySystem;
                            // Within one league the source with the lower ID wins, so among
                            // same-league ties the outcome does not depend on list order.
                            // Equal-distance neighbours of the same faction never change the
                            // source.
                            containingFaction = nearbySystem.Faction;
                        }
                    }
                }
            }
            // The winner must also be strictly fewer than ProximityDom.MaxNearbyDistance steps
            // away. A contested tie yields null.
            if (distance < ProximityDom.MaxNearbyDistance && !contested)
            {
                return containingFaction;
            }
            else
            {
                return null;
            }
        }
    }
}
