/*
 * Pairs faction leaders with the archons of leagues that the proximity system lists as near their
 * faction, calling VisibilityDom.EnsureAwarenessOf with the leaders first and the archons second.
 * Nearness is read from the LeagueProximity and FactionProximity components. Changes to it arrive
 * through ProximityDom's NearbyFactionsOfLeagueChangedEvent, while leader and archon changes
 * arrive as CoreDom edge events. EnsureCorrect rebuilds across all enabled leagues, and each
 * handler redoes only the pairs that involve the changed entity.
 */
using System.Linq;
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.ProximitySys;
using Telmetra.StarDynasties.Engine.Simulation.Core.Events;
using Telmetra.StarDynasties.Engine.Simulation.ProximitySys.Components;
using Telmetra.StarDynasties.Engine.Simulation.ProximitySys.Events;

namespace Telmetra.StarDynasties.Engine.Simulation.Visibility.Rules {

    internal class LeadersAwareOfArchonsNearbyToFaction: VisibilityRule,
        IEntityEventSubscriber < LegalLeaderChangedEventArgs>,
        IEntityEventSubscriber < ActingLeaderChangedEventArgs>,
        IEntityEventSubscriber < NearbyFactionsOfLeagueChangedEventArgs>,
        IEntityEventSubscriber < LegalArchonChangedEventArgs>,
        IEntityEventSubscriber < ActingArchonChangedEventArgs> {
    
        /// <summary>
        /// Four subscriptions go to CoreDom edge events. The fifth is taken from ProximityDom,
        /// which is fetched through Game.Domains.
        /// </summary>
        public LeadersAwareOfArchonsNearbyToFaction( Game game ): base( game ) {
            CoreDom.EdgeChanges.LegalLeaderChangedEvent.Subscribe( this );
            CoreDom.EdgeChanges.ActingLeaderChangedEvent.Subscribe( this );
            CoreDom.EdgeChanges.LegalArchonChangedEvent.Subscribe( this );
            CoreDom.EdgeChanges.ActingArchonChangedEvent.Subscribe( this );
            Game.Domains.Get < ProximityDom>().NearbyFactionsOfLeagueChangedEvent.Subscribe( this );
        }

        /// <summary>
        /// For each enabled league, it takes the leaders of every faction in its
        /// LeagueProximity.NearbyFactionList. For example, two nearby factions with one and two
        /// leaders give three leaders, all paired with that league's archons.
        /// </summary>
        public override void EnsureCorrect() {
            foreach ( League league in Game.Galaxy.LeagueList ) {
                if (league.IsEnabled) {
                    VisibilityDom.EnsureAwarenessOf(
                        league.Get < LeagueProximity>().NearbyFactionList.SelectMany( f => f.LeaderList ),
                        league.GetArchons()
                    );
                }
            }
        }

        /*
         * EVENT HANDLERS
         */

        public void HandleEvent( Entity entity, LegalLeaderChangedEventArgs eventArgs ) {
            if (eventArgs.NewLegalLeader != null) {
                // Here nearness is read from the faction's side: one call is made per league in
                // its FactionProximity.NearbyLeagueList. An empty list adds nothing.
                foreach (League nearbyLeague in eventArgs.Faction.Get < FactionProximity>().NearbyLeagueList) {
                    VisibilityDom.EnsureAwarenessOf( eventArgs.NewLegalLeader, nearbyLeague.GetArchons() );
                }
            }
        }

        public void HandleEvent( Entity entity, ActingLeaderChangedEventArgs eventArgs ) {
            if (eventArgs.NewActingLeader != null) {
                foreach (League nearbyLeague in eventArgs.Faction.Get < FactionProximity>().NearbyLeagueList) {
                    VisibilityDom.EnsureAwarenessOf( eventArgs.NewActingLeader, nearbyLeague.GetArchons() );
                }
            }
        }

        /// <summary>
        /// There is no null guard. The factions come from the event itself, not from reading
        /// LeagueProximity again.
        /// </summary>
        public void HandleEvent( Entity entity, NearbyFactionsOfLeagueChangedEventArgs eventArgs ) {
            VisibilityDom.EnsureAwarenessOf(
                eventArgs.NearbyFactions.SelectMany( f => f.LeaderList ),
                eventArgs.League.GetArchons()
            );
        }

        /// <summary>
        /// The new archon is paired with the leaders of all factions near its league. The
        /// acting-archon handler does the same.
        /// </summary>
        public void HandleEvent( Entity entity, LegalArchonChangedEventArgs eventArgs ) {
            if (eventArgs.NewLegalArchon != null) {
                VisibilityDom.EnsureAwarenessOf(
                    eventArgs.League.Get < LeagueProximity>().NearbyFactionList.SelectMany( f => f.LeaderList ),
                    eventArgs.NewLegalArchon
                );
            }
        }

        public void HandleEvent( Entity entity, ActingArchonChangedEventArgs eventArgs ) {
            if (eventArgs.NewActingArchon != null) {
                VisibilityDom.EnsureAwarenessOf(
                    eventArgs.League.Get < LeagueProximity>().NearbyFactionList.SelectMany( f => f.LeaderList ),
                    eventArgs.NewActingArchon
                );
            }
        }
    }
}
