/*
 * Pairs the leaders of every faction in a league with the archons of leagues near that league,
 * calling VisibilityDom.EnsureAwarenessOf with the leaders first. Nearness runs league to league
 * through LeagueProximity.NearbyLeagueList, so a leader is affected only through its faction's
 * league membership. For that reason FactionLeagueChangedEvent is handled here too. EnsureCorrect
 * sweeps all enabled leagues, and the handlers cover changes to leaders, archons, membership and
 * nearby leagues.
 */
using System.Linq;
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.ProximitySys;
using Telmetra.StarDynasties.Engine.Simulation.Core.Events;
using Telmetra.StarDynasties.Engine.Simulation.ProximitySys.Components;
using Telmetra.StarDynasties.Engine.Simulation.ProximitySys.Events;

namespace Telmetra.StarDynasties.Engine.Simulation.Visibility.Rules {

    internal class LeadersAwareOfArchonsNearbyToLeague: VisibilityRule,
        IEntityEventSubscriber < LegalLeaderChangedEventArgs>,
        IEntityEventSubscriber < ActingLeaderChangedEventArgs>,
        IEntityEventSubscriber < NearbyLeaguesOfLeagueChangedEventArgs>,
        IEntityEventSubscriber < LegalArchonChangedEventArgs>,
        IEntityEventSubscriber < ActingArchonChangedEventArgs>,
        IEntityEventSubscriber < FactionLeagueChangedEventArgs> {
    
        /// <summary>
        /// Five subscriptions go to CoreDom edge events, and the nearby-leagues event comes from
        /// ProximityDom.
        /// </summary>
        public LeadersAwareOfArchonsNearbyToLeague( Game game ): base( game ) {
            CoreDom.EdgeChanges.LegalLeaderChangedEvent.Subscribe( this );
            CoreDom.EdgeChanges.ActingLeaderChangedEvent.Subscribe( this );
            CoreDom.EdgeChanges.LegalArchonChangedEvent.Subscribe( this );
            CoreDom.EdgeChanges.ActingArchonChangedEvent.Subscribe( this );
            CoreDom.EdgeChanges.FactionLeagueChangedEvent.Subscribe( this );
            Game.Domains.Get < ProximityDom>().NearbyLeaguesOfLeagueChangedEvent.Subscribe( this );
        }

        /// <summary>
        /// For each enabled league, the leaders of its own factions are paired with the archons of
        /// all nearby leagues. For example, two factions with one leader each, next to leagues
        /// holding one and two archons, give two leaders against three archons.
        /// </summary>
        public override void EnsureCorrect() {
            foreach ( League league in Game.Galaxy.LeagueList ) {
                if (league.IsEnabled) {
                    VisibilityDom.EnsureAwarenessOf(
                        league.FactionList.SelectMany( f => f.LeaderList ),
                        league.Get < LeagueProximity>().NearbyLeagueList
                            .SelectMany( l => l.GetArchons() )
                    );
                }
            }
        }

        /*
         * EVENT HANDLERS
         */

        public void HandleEvent( Entity entity, LegalLeaderChangedEventArgs eventArgs ) {
            // The faction must belong to a league, because the nearby leagues, and so the archons,
            // are reached only through that league. The acting-leader handler applies the same
            // checks.
            if (eventArgs.NewLegalLeader != null && eventArgs.Faction.League != null) {
                VisibilityDom.EnsureAwarenessOf(
                    eventArgs.NewLegalLeader,
                    eventArgs.Faction.League.Get < LeagueProximity>().NearbyLeagueList
                        .SelectMany( l => l.GetArchons() )
                );
            }
        }

        public void HandleEvent( Entity entity, ActingLeaderChangedEventArgs eventArgs ) {
            if (eventArgs.NewActingLeader != null && eventArgs.Faction.League != null) {
                VisibilityDom.EnsureAwarenessOf(
                    eventArgs.NewActingLeader,
                    eventArgs.Faction.League.Get < LeagueProximity>().NearbyLeagueList
                        .SelectMany( l => l.GetArchons() )
                );
            }
        }

        /// <summary>
        /// Here the changed league supplies the archons, and the leagues carried by the event
        /// supply the leaders, through their factions. This is the reverse of the direction used in
        /// the sweep. There is no null guard.
        /// </summary>
        public void HandleEvent( Entity entity, NearbyLeaguesOfLeagueChangedEventArgs eventArgs ) {
            VisibilityDom.EnsureAwarenessOf(
                eventArgs.NearbyLeagues.SelectMany( l => l.FactionList ).SelectMany( f => f.LeaderList ),
                eventArgs.League.GetArchons()
            );
        }

        /// <summary>
        /// The new archon is paired with the leaders of every faction in every league near its own,
        /// which matches the direction of the nearby-leagues handler. The acting-archon handler
        /// mirrors it.
        /// </summary>
        public void HandleEvent( Entity entity, LegalArchonChangedEventArgs eventArgs ) {
            if (eventArgs.NewLegalArchon != null) {
                VisibilityDom.EnsureAwarenessOf(
                    eventArgs.League.Get < LeagueProximity>().NearbyLeagueList
                        .SelectMany( l => l.FactionList )
                        .SelectMany( f => f.LeaderList ),
                    eventArgs.NewLegalArchon
                );
            }
        }

        public void HandleEvent( Entity entity, ActingArchonChangedEventArgs eventArgs ) {
            if (eventArgs.NewActingArchon != null) {
                VisibilityDom.EnsureAwarenessOf(
                    eventArgs.League.Get < LeagueProximity>().NearbyLeagueList
                        .SelectMany( l => l.FactionList )
                        .SelectMany( f => f.LeaderList ),
                    eventArgs.NewActingArchon
                );
            }
        }

        /// <summary>
        /// A faction joining a league pairs its leaders with the archons of leagues near the new
        /// league. A null NewLeague means it left, and nothing is added.
        /// </summary>
        public void HandleEvent( Entity entity, FactionLeagueChangedEventArgs eventArgs ) {
            if (eventArgs.NewLeague != null) {
                VisibilityDom.EnsureAwarenessOf(
                    eventArgs.Faction.LeaderList,
                    eventArgs.NewLeague.Get < LeagueProximity>().NearbyLeagueList
                        .SelectMany( l => l.GetArchons() )
                );
            }
        }
    }
}
