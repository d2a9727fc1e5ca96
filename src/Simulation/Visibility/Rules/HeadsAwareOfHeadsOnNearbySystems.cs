/*
 * Makes the heads of populated star systems aware of the heads of populated systems near them,
 * using the proximity domain's nearby-system lists. EnsureCorrect walks every system and each of
 * its nearby systems, skipping a pair unless both are populated. The handlers redo this for one
 * house when its legal or acting head or its home system changes, and for one system when its
 * nearby list changes. The head and home-system handlers call EnsureMutualAwareness. The sweep and
 * the nearby-list handler call EnsureAwarenessOf with the system's own heads passed first.
 */
using System;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Simulation.Core.Events;
using Telmetra.StarDynasties.Engine.Simulation.ProximitySys.Events;
using Telmetra.StarDynasties.Engine.ProximitySys;
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.Memory.Collections;

namespace Telmetra.StarDynasties.Engine.Simulation.Visibility.Rules
{
    class HeadsAwareOfHeadsOnNearbySystems : VisibilityRule, 
        IEntityEventSubscriber<LegalHeadChangedEventArgs>,
        IEntityEventSubscriber<ActingHeadChangedEventArgs>,
        IEntityEventSubscriber<HouseHomeSystemChangedEventArgs>,
        IEntityEventSubscriber<NearbySystemsOfSystemChangedEventArgs>
    {
        public HeadsAwareOfHeadsOnNearbySystems(Game game) : base(game)
        {
            CoreDom.EdgeChanges.LegalHeadChangedEvent.Subscribe(this);
            CoreDom.EdgeChanges.ActingHeadChangedEvent.Subscribe(this);
            CoreDom.EdgeChanges.HouseHomeSystemChangedEvent.Subscribe(this);
            Game.Domains.Get<ProximityDom>().NearbySystemsOfSystemChangedEvent.Subscribe(this);
        }

        public override void EnsureCorrect()
        {
            var systems = Game.Galaxy.AllStarSystemList;

            for (int starCt = 0; starCt < systems.Count; starCt++)
            {
                // Unpopulated systems are skipped before their nearby list is read, so only pairs
                // where both systems are populated are linked.
                if (systems[starCt].IsPopulated())
                {
                    var nearbySystems = systems[starCt].Get<StarProximity>().NearbySystemList;
                    for (int nearbyCt = 0; nearbyCt < nearbySystems.Count; nearbyCt++)
                    {
                        if (nearbySystems[nearbyCt].IsPopulated())
                        {
                            // Both collections from GetHeads are disposed on each pass of the
                            // inner loop. For a system with three populated neighbours, GetHeads
                            // is called six times in total.
                            using (var heads = systems[starCt].GetHeads())
                            using (var nearbyHeads = nearbySystems[nearbyCt].GetHeads())
                            {
                                VisibilityDom.EnsureAwarenessOf(heads, nearbyHeads);
                            }
                        }
                    }
                }
            }
        }

        void IEntityEventSubscriber<LegalHeadChangedEventArgs>.HandleEvent(Entity entity, LegalHeadChangedEventArgs eventArgs)
        {
            // A null new head means there is nobody to introduce.
            if (eventArgs.NewLegalHead != null && eventArgs.House.HomeSystem != null)
            {
                // A house without a home system has no nearby systems, so it is skipped above.
                var systems = eventArgs.House.HomeSystem.Get<StarProximity>().NearbySystemList;
                // Only the neighbours are checked for being populated; the house's own home system
                // is used as it is.
                for (int ct = 0; ct < systems.Count; ct++)
                {
                    if (systems[ct].IsPopulated())
                    {
                        using (var nearbyHeads = systems[ct].GetHeads())
                        {
                            // Mutual: the new head learns of each neighbouring head, and each
                            // neighbouring head learns of the new head.
                            VisibilityDom.EnsureMutualAwareness(eventArgs.NewLegalHead, nearbyHeads);
                        }
                    }
                }
            }
        }

        void IEntityEventSubscriber<ActingHeadChangedEventArgs>.HandleEvent(Entity entity, ActingHeadChangedEventArgs eventArgs)
        {
            // Mirrors the legal-head handler for the acting head.
            if (eventArgs.NewActingHead != null && eventArgs.House.HomeSystem != null)
            {
                var systems = eventArgs.House.HomeSystem.Get<StarProximity>().NearbySystemList;
                for (int ct = 0; ct < systems.Count; ct++)
                {
                    if (systems[ct].IsPopulated())
                    {
                        using (var nearbyHeads = systems[ct].GetHeads())
                        {
                            VisibilityDom.EnsureMutualAwareness(eventArgs.NewActingHead, nearbyHeads);
                        }
                    }
                }
            }
        }

        void IEntityEventSubscriber<HouseHomeSystemChangedEventArgs>.HandleEvent(Entity entity, HouseHomeSystemChangedEventArgs eventArgs)
        {
            // A house moving to no home system introduces nobody.
            if (eventArgs.NewHomeSystem != null)
            {
                var systems = eventArgs.NewHomeSystem.Get<StarProximity>().NearbySystemList;
                for (int ct = 0; ct < systems.Count; ct++)
                {
                    if (systems[ct].IsPopulated())
                    {
                        using (var nearbyHeads = systems[ct].GetHeads())
                        {
                            // All current heads of the house, not just one, are paired mutually
                            // with the heads of each populated neighbour of the new home.
                            VisibilityDom.EnsureMutualAwareness(eventArgs.House.HeadList, nearbyHeads);
                        }
                    }
                }
            }
        }

        void IEntityEventSubscriber<NearbySystemsOfSystemChangedEventArgs>.HandleEvent(Entity entity, NearbySystemsOfSystemChangedEventArgs eventArgs)
        {
            // The event carries the system and its nearby list; each populated entry in that list
            // is paired with the system's heads.
            for (int ct = 0; ct < eventArgs.NearbySystems.Count; ct++)
            {
                if (eventArgs.NearbySystems[ct].IsPopulated())
                {
                    // The system's own heads are fetched again for each nearby system, and the
                    // system itself is not checked for being populated here.
                    using (var heads = eventArgs.StarSystem.GetHeads())
                    using (var nearbyHeads = eventArgs.NearbySystems[ct].GetHeads())
                    {
                        VisibilityDom.EnsureAwarenessOf(heads, nearbyHeads);
                    }
                }
            }
        }
    }
}
