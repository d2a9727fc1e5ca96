/*
 * Keeps the archons of each league aware of the leaders of the factions that proximity marks as
 * near that league. EnsureCorrect does a full sweep over every enabled league. The five handlers
 * repeat the same pairing for only the part that changed: a league's nearby faction list, a
 * faction's new legal or acting leader, or a league's new legal or acting archon. Each call passes
 * archons first and leaders second to VisibilityDom.EnsureAwarenessOf. Vacated posts (null new
 * holders) are skipped, so nothing in this rule removes awareness.
 */
using System;
using System.Linq;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Simulation.ProximitySys.Events;
using Telmetra.StarDynasties.Engine.Simulation.ProximitySys.Components;
using Telmetra.StarDynasties.Engine.Simulation.Core.Events;
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.ProximitySys;

namespace Telmetra.StarDynasties.Engine.Simulation.Visibility.Rules
{
    class ArchonsAwareOfLeadersNearbyToLeague : VisibilityRule,
        IEntityEventSubscriber<NearbyFactionsOfLeagueChangedEventArgs>,
        IEntityEventSubscriber<LegalLeaderChangedEventArgs>,
        IEntityEventSubscriber<ActingLeaderChangedEventArgs>,
        IEntityEventSubscriber<LegalArchonChangedEventArgs>,
        IEntityEventSubscriber<ActingArchonChangedEventArgs>
    {
        /// <summary>
        /// Handlers only receive events raised after these subscriptions; awareness that should
        /// already exist is covered by the EnsureCorrect sweep.
        /// </summary>
        public ArchonsAwareOfLeadersNearbyToLeague(Game game) : base(game)
        {
            Game.Domains.Get<ProximityDom>().NearbyFactionsOfLeagueChangedEvent.Subscribe(this);
            CoreDom.EdgeChanges.LegalLeaderChangedEvent.Subscribe(this);
            CoreDom.EdgeChanges.ActingLeaderChangedEvent.Subscribe(this);

            CoreDom.EdgeChanges.LegalArchonChangedEvent.Subscribe(this);
            CoreDom.EdgeChanges.ActingArchonChangedEvent.Subscribe(this);
        }

        public override void EnsureCorrect()
        {
            foreach (var league in Game.Galaxy.LeagueList)
            {
                // Disabled leagues are skipped, so their archons gain no awareness in the sweep.
                if (league.IsEnabled)
                {
                    //Ensures each archon is aware of the leaders of nearby factions
                    VisibilityDom.EnsureAwarenessOf(league.GetArchons(), league.Get<LeagueProximity>().NearbyFactionList.SelectMany(f => f.LeaderList));
                }
            }
        }

        public void HandleEvent(Entity entity, NearbyFactionsOfLeagueChangedEventArgs eventArgs)
        {
            // Uses the nearby faction list carried by the event and flattens it to all their
            // leaders; for example, two nearby factions with two leaders each give four leaders
            // for every archon.
            VisibilityDom.EnsureAwarenessOf(eventArgs.League.GetArchons(), eventArgs.NearbyFactions.SelectMany(f => f.LeaderList));
        }

        public void HandleEvent(Entity entity, LegalLeaderChangedEventArgs eventArgs)
        {
            // A null new leader means the post was left empty, so there is no one new to reveal.
            if (eventArgs.NewLegalLeader != null)
            {
                // Starts from the faction and gathers the archons of every league near it, so one
                // new leader is revealed to the archons of several leagues at once.
                VisibilityDom.EnsureAwarenessOf(eventArgs.Faction.Get<FactionProximity>().NearbyLeagueList.SelectMany(l => l.GetArchons()), eventArgs.NewLegalLeader);
            }
        }

        public void HandleEvent(Entity entity, ActingLeaderChangedEventArgs eventArgs)
        {
            if (eventArgs.NewActingLeader != null)
            {
                VisibilityDom.EnsureAwarenessOf(eventArgs.Faction.Get<FactionProximity>().NearbyLeagueList.SelectMany(l => l.GetArchons()), eventArgs.NewActingLeader);
            }
        }

        public void HandleEvent(Entity entity, LegalArchonChangedEventArgs eventArgs)
        {
            if (eventArgs.NewLegalArchon != null)
            {
                // A new archon is given every leader of every faction currently near its league,
                // the same set the sweep would give it.
                VisibilityDom.EnsureAwarenessOf(eventArgs.NewLegalArchon, eventArgs.League.Get<LeagueProximity>().NearbyFactionList.SelectMany(f => f.LeaderList));
            }
        }

        public void HandleEvent(Entity entity, ActingArchonChangedEventArgs eventArgs)
        {
            if (eventArgs.NewActingArchon != null)
            {
                // Mirrors the legal-archon handler for the acting archon.
                VisibilityDom.EnsureAwarenessOf(eventArgs.NewActingArchon, eventArgs.League.Get<LeagueProximity>().NearbyFactionList.SelectMany(f => f.LeaderList));
            }
        }
    }
}
