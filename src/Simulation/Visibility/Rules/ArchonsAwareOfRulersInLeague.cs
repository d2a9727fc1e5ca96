/*
 * Keeps the archons of each league aware of the rulers of the league's member factions, the rulers
 * of systems those factions gain, and the heads of ruling houses. EnsureCorrect rebuilds the
 * combined ruler set for each enabled league and applies it to every archon of that league. Seven
 * explicit interface handlers cover what changes: a faction joining a league, a system changing
 * faction, a house becoming a ruling house, a new legal or acting head, and a new legal or acting
 * archon. Every handler ignores a null new value. The handlers that look up a league from a
 * faction, house or head also skip a null league.
 */
using System;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Simulation.Core.Events;
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.Memory.Collections;

namespace Telmetra.StarDynasties.Engine.Simulation.Visibility.Rules
{
    class ArchonsAwareOfRulersInLeague : VisibilityRule,
        IEntityEventSubscriber<FactionLeagueChangedEventArgs>,
        IEntityEventSubscriber<SystemFactionChangedEventArgs>,
        IEntityEventSubscriber<RulingHouseChangedEventArgs>,
        IEntityEventSubscriber<LegalHeadChangedEventArgs>,
        IEntityEventSubscriber<ActingHeadChangedEventArgs>,
        IEntityEventSubscriber<LegalArchonChangedEventArgs>,
        IEntityEventSubscriber<ActingArchonChangedEventArgs>
    {
        /// <summary>
        /// All seven subscriptions are CoreDom edge-change events, delivered to the explicit
        /// interface implementations below.
        /// </summary>
        public ArchonsAwareOfRulersInLeague(Game game) : base(game)
        {
            CoreDom.EdgeChanges.FactionLeagueChangedEvent.Subscribe(this);
            CoreDom.EdgeChanges.SystemFactionChangedEvent.Subscribe(this);
            CoreDom.EdgeChanges.RulingHouseChangedEvent.Subscribe(this);
            CoreDom.EdgeChanges.LegalHeadChangedEvent.Subscribe(this);
            CoreDom.EdgeChanges.ActingHeadChangedEvent.Subscribe(this);
            CoreDom.EdgeChanges.LegalArchonChangedEvent.Subscribe(this);
            CoreDom.EdgeChanges.ActingArchonChangedEvent.Subscribe(this);
        }

        public override void EnsureCorrect()
        {
            // One list serves the whole sweep and is disposed when the using block ends.
            using (var rulers = PooledList<Character>.Get())
            {
                var leagues = Game.Galaxy.LeagueList;

                for (int leagueCt = 0; leagueCt < leagues.Count; leagueCt++)
                {
                    var league = leagues[leagueCt];

                    //Uses enabled as a proaxy for world built.
                    if (league.IsEnabled)
                    {
                        //Ensures archons are aware of the league's rulers
                        rulers.Clear();
                        // The list is cleared just before this loop. With leagues A then B, B's
                        // archons therefore get only B's rulers and none of A's.
                        for (int factionCt = 0; factionCt < league.FactionList.Count; factionCt++)
                        {
                            // AppendRulers adds to the shared list rather than returning a new
                            // one, so all factions of the league build one combined set.
                            league.FactionList[factionCt].AppendRulers(rulers);
                        }

                        // Every archon of the league receives the same combined list.
                        foreach (var archon in league.GetArchons())
                        {
                            VisibilityDom.EnsureAwarenessOf(archon, rulers);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// As an explicit implementation, this handler is reachable only through the
        /// IEntityEventSubscriber interface, which the event dispatch uses.
        /// </summary>
        void IEntityEventSubscriber<FactionLeagueChangedEventArgs>.HandleEvent(Entity entity, FactionLeagueChangedEventArgs eventArgs)
        {
            // A faction with no new league reveals nothing, and nothing is removed here from the
            // old league's archons.
            if (eventArgs.NewLeague != null)
            {
                //Ensures archons are aware of faction rulers
                using (var rulers = eventArgs.Faction.GetRulers())
                {
                    // Only this one faction's rulers are added, not the whole league's. The using
                    // block disposes the collection from GetRulers after all archons are updated.
                    foreach (var archon in eventArgs.NewLeague.GetArchons())
                    {
                        VisibilityDom.EnsureAwarenessOf(archon, rulers);
                    }
                }
            }
        }

        void IEntityEventSubscriber<SystemFactionChangedEventArgs>.HandleEvent(Entity entity, SystemFactionChangedEventArgs eventArgs)
        {
            // Both checks are needed: a system may pass to no faction, or to a faction outside any
            // league, and in either case there are no archons to inform.
            if (eventArgs.NewFaction != null && eventArgs.NewFaction.League != null)
            {
                //Ensures archons are aware of system rulers
                foreach (var archon in eventArgs.NewFaction.League.GetArchons())
                {
                    // Only the rulers of the system that changed hands are added, taken from its
                    // RulerList.
                    VisibilityDom.EnsureAwarenessOf(archon, eventArgs.StarSystem.RulerList);
                }
            }
        }

        void IEntityEventSubscriber<RulingHouseChangedEventArgs>.HandleEvent(Entity entity, RulingHouseChangedEventArgs eventArgs)
        {
            if (eventArgs.NewRulingHouse != null)
            {
                // GetLeague resolves the house's league; a house with no league has no archons to
                // inform.
                var league = eventArgs.NewRulingHouse.GetLeague();
                if (league != null)
                {
                    //Archons are aware of house heads
                    foreach (var archon in league.GetArchons())
                    {
                        // Reveals the house's current heads to each archon of its league.
                        VisibilityDom.EnsureAwarenessOf(archon, eventArgs.NewRulingHouse.HeadList);
                    }
                }
            }
        }

        void IEntityEventSubscriber<LegalHeadChangedEventArgs>.HandleEvent(Entity entity, LegalHeadChangedEventArgs eventArgs)
        {
            if (eventArgs.NewLegalHead != null)
            {
                var league = eventArgs.NewLegalHead.GetLeague();
                if (league != null)
                {
                    // Here all archons are passed as one group with the single new head as the
                    // target, rather than looping per archon.
                    VisibilityDom.EnsureAwarenessOf(league.GetArchons(), eventArgs.NewLegalHead);
                }
            }
        }

        void IEntityEventSubscriber<ActingHeadChangedEventArgs>.HandleEvent(Entity entity, ActingHeadChangedEventArgs eventArgs)
        {
            if (eventArgs.NewActingHead != null)
            {
                var league = eventArgs.NewActingHead.GetLeague();
                if (league != null)
                {
                    VisibilityDom.EnsureAwarenessOf(league.GetArchons(), eventArgs.NewActingHead);
                }
            }
        }

        void IEntityEventSubscriber<LegalArchonChangedEventArgs>.HandleEvent(Entity entity, LegalArchonChangedEventArgs eventArgs)
        {
            if (eventArgs.NewLegalArchon != null)
            {
                //Faction changes that might have not triggered too because 
                //the governing faction didn't actually change.
                using (var rulers = PooledList<Character>.Get())
                {
                    rulers.Clear();
                    // Builds the same combined set that EnsureCorrect builds for one league, but
                    // hands it only to the new archon.
                    for (int factionCt = 0; factionCt < eventArgs.League.FactionList.Count; factionCt++)
                    {
                        eventArgs.League.FactionList[factionCt].AppendRulers(rulers);
                    }

                    VisibilityDom.EnsureAwarenessOf(eventArgs.NewLegalArchon, rulers);
                }
            }
        }

        void IEntityEventSubscriber<ActingArchonChangedEventArgs>.HandleEvent(Entity entity, ActingArchonChangedEventArgs eventArgs)
        {
            if (eventArgs.NewActingArchon != null)
            {
                //Faction changes that might have not triggered too because 
                //the governing faction didn't actually change.
                using (var rulers = PooledList<Character>.Get())
                {
                    rulers.Clear();
                    // Mirrors the legal-archon handler for the acting archon.
                    for (int factionCt = 0; factionCt < eventArgs.League.FactionList.Count; factionCt++)
                    {
                        eventArgs.League.FactionList[factionCt].AppendRulers(rulers);
                    }

                    VisibilityDom.EnsureAwarenessOf(eventArgs.NewActingArchon, rulers);
                }
            }
        }
    }
}
