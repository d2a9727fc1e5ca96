/*
 * Pairs the heads of houses living in a league's populated systems with that league's archons by
 * calling VisibilityDom.EnsureAwarenessOf, always with the heads first and the archons second.
 * EnsureCorrect sweeps every enabled league in full. The seven HandleEvent overloads, registered
 * in the constructor, each redo only the part that one changed edge touches, such as a faction
 * joining a league or a new archon taking office. Each handler reads only the new value of its
 * edge and does nothing when that value is null.
 */
using System.Linq;
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Simulation.Core.Events;

namespace Telmetra.StarDynasties.Engine.Simulation.Visibility.Rules {

    internal class HeadsAwareOfTheirArchons: VisibilityRule,
        IEntityEventSubscriber < FactionLeagueChangedEventArgs>,
        IEntityEventSubscriber < SystemFactionChangedEventArgs>,
        IEntityEventSubscriber < HouseHomeSystemChangedEventArgs>,
        IEntityEventSubscriber < LegalHeadChangedEventArgs>,
        IEntityEventSubscriber < ActingHeadChangedEventArgs>,
        IEntityEventSubscriber < LegalArchonChangedEventArgs>,
        IEntityEventSubscriber < ActingArchonChangedEventArgs> {
    
        /// <summary>
        /// Each Subscribe call sends its CoreDom edge event to the HandleEvent overload whose args
        /// type matches. If one is dropped, this rule picks up that kind of change only when
        /// EnsureCorrect runs.
        /// </summary>
        public HeadsAwareOfTheirArchons( Game game ): base( game ) {
            CoreDom.EdgeChanges.FactionLeagueChangedEvent.Subscribe( this );
            CoreDom.EdgeChanges.SystemFactionChangedEvent.Subscribe( this );
            CoreDom.EdgeChanges.HouseHomeSystemChangedEvent.Subscribe( this );
            CoreDom.EdgeChanges.LegalHeadChangedEvent.Subscribe( this );
            CoreDom.EdgeChanges.ActingHeadChangedEvent.Subscribe( this );
            CoreDom.EdgeChanges.LegalArchonChangedEvent.Subscribe( this );
            CoreDom.EdgeChanges.ActingArchonChangedEvent.Subscribe( this );
        }

        /// <summary>
        /// Full rebuild: for each enabled league, it takes the systems, keeps the populated ones,
        /// and flattens resident houses into their heads. For example, a league with three systems,
        /// one unpopulated and two each hosting one house with two heads, yields four heads, all
        /// paired with league.GetArchons(). Disabled leagues are skipped entirely.
        /// </summary>
        public override void EnsureCorrect() {
            foreach ( League league in Game.Galaxy.LeagueList ) {
                if (league.IsEnabled) {
                    VisibilityDom.EnsureAwarenessOf(
                        league.GetSystems()
                            .Where( s => s.IsPopulated() )
                            .SelectMany( s => s.ResidentHouseList )
                            .SelectMany( h => h.HeadList ),
                        league.GetArchons()
                    );
                }
            }
        }

        /*
         * EVENT HANDLERS
         */

        public void HandleEvent( Entity entity, FactionLeagueChangedEventArgs eventArgs ) {
            // A faction moving into a league brings only its own systems, so only those systems'
            // heads are walked, not the whole league's. A null NewLeague means the faction left a
            // league, and there is nothing to add.
            if (eventArgs.NewLeague != null) {
                VisibilityDom.EnsureAwarenessOf(
                    eventArgs.Faction.SystemList
                        .Where( s => s.IsPopulated() )
                        .SelectMany( s => s.ResidentHouseList )
                        .SelectMany( h => h.HeadList ),
                    eventArgs.NewLeague.GetArchons()
                );
            }
        }

        public void HandleEvent( Entity entity, SystemFactionChangedEventArgs eventArgs ) {
            // Both the new faction and that faction's league must exist, because the archons come
            // from the league. The heads are those of every house resident in the system that
            // changed hands.
            if (eventArgs.NewFaction != null && eventArgs.NewFaction.League != null) {
                VisibilityDom.EnsureAwarenessOf(
                    eventArgs.StarSystem.ResidentHouseList.SelectMany( h => h.HeadList ),
                    eventArgs.NewFaction.League.GetArchons()
                );
            }
        }

        public void HandleEvent( Entity entity, HouseHomeSystemChangedEventArgs eventArgs ) {
            if (eventArgs.NewHomeSystem != null) {
                // The league is looked up from the house after its move, so it reflects the new
                // home system. A house whose new home has no league is skipped.
                League league = eventArgs.House.GetLeague();
                if (league != null) {
                    VisibilityDom.EnsureAwarenessOf( eventArgs.House.HeadList, league.GetArchons() );
                }
            }
        }

        /// <summary>
        /// Only the one new head is passed, as a single entity, against all archons of the house's
        /// league. The acting-head handler below follows the same steps.
        /// </summary>
        public void HandleEvent( Entity entity, LegalHeadChangedEventArgs eventArgs ) {
            if (eventArgs.NewLegalHead != null) {
                League league = eventArgs.House.GetLeague();
                if (league != null) {
                    VisibilityDom.EnsureAwarenessOf( eventArgs.NewLegalHead, league.GetArchons() );
                }
            }
        }

        public void HandleEvent( Entity entity, ActingHeadChangedEventArgs eventArgs ) {
            if (eventArgs.NewActingHead != null) {
                League league = eventArgs.House.GetLeague();
                if (league != null) {
                    VisibilityDom.EnsureAwarenessOf( eventArgs.NewActingHead, league.GetArchons() );
                }
            }
        }

        /// <summary>
        /// This is the reverse of the head handlers: a single new archon is paired with every head
        /// in the league's populated systems, using the same query as EnsureCorrect. The
        /// acting-archon handler mirrors it.
        /// </summary>
        public void HandleEvent( Entity entity, LegalArchonChangedEventArgs eventArgs ) {
            if (eventArgs.NewLegalArchon != null) {
                VisibilityDom.EnsureAwarenessOf(
                    eventArgs.League.GetSystems()
                        .Where( s => s.IsPopulated() )
                        .SelectMany( s => s.ResidentHouseList )
                        .SelectMany( h => h.HeadList ),
                    eventArgs.NewLegalArchon
                );
            }
        }

        public void HandleEvent( Entity entity, ActingArchonChangedEventArgs eventArgs ) {
            if (eventArgs.NewActingArchon != null) {
                VisibilityDom.EnsureAwarenessOf(
                    eventArgs.League.GetSystems()
                        .Where( s => s.IsPopulated() )
                        .SelectMany( s => s.ResidentHouseList )
                        .SelectMany( h => h.HeadList ),
                    eventArgs.NewActingArchon
                );
            }
        }
    }
}
