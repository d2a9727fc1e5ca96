/*
 * Keeps every leader in a league aware of every other leader in the same league. The full pass
 * passes a league's flattened leader list to EnsureAwarenessOf as both arguments. The three event
 * handlers instead use EnsureMutualAwareness between the league's current leaders and only the
 * faction or character that changed. Disabled leagues are skipped in the full pass; the handlers
 * do not check IsEnabled.
 */
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Simulation.Core.Events;
using System.Linq;

namespace Telmetra.StarDynasties.Engine.Simulation.Visibility.Rules
{
    /// <summary>
    /// Rule that ensures leaders on the same league are known to each other.
    /// </summary>
    internal class LeadersAwareOfOtherLeadersInLeague : VisibilityRule,
        IEntityEventSubscriber<FactionLeagueChangedEventArgs>,
        IEntityEventSubscriber<LegalLeaderChangedEventArgs>,
        IEntityEventSubscriber<ActingLeaderChangedEventArgs>
    {
        public LeadersAwareOfOtherLeadersInLeague(Game game)
            : base(game)
        {
            this.CoreDom.EdgeChanges.FactionLeagueChangedEvent.Subscribe(this);
            this.CoreDom.EdgeChanges.LegalLeaderChangedEvent.Subscribe(this);
            this.CoreDom.EdgeChanges.ActingLeaderChangedEvent.Subscribe(this);
        }

        public override void EnsureCorrect()
        {
            foreach (League league in Game.Galaxy.LeagueList)
            {
                if (league.IsEnabled)
                {
                    // This lazily evaluated query is passed as both the source and the target
                    // argument.
                    var leaders = league.FactionList.SelectMany(f => f.LeaderList);
                    VisibilityDom.EnsureAwarenessOf(leaders, leaders);
                }
            }
        }

        /// <summary>
        /// The joining faction's leaders and the new league's leaders are paired both ways; a null
        /// NewLeague is ignored.
        /// </summary>
        public void HandleEvent(Entity entity, FactionLeagueChangedEventArgs eventArgs)
        {
            if (eventArgs.NewLeague != null)
            {
                this.VisibilityDom.EnsureMutualAwareness(eventArgs.NewLeague.FactionList.SelectMany(f => f.LeaderList),
                    eventArgs.Faction.LeaderList);
            }
        }

        /// <summary>
        /// The new legal leader and the league's leaders are paired both ways, provided the faction
        /// currently has a league.
        /// </summary>
        public void HandleEvent(Entity entity, LegalLeaderChangedEventArgs eventArgs)
        {
            if (eventArgs.NewLegalLeader != null && eventArgs.Faction.League != null)
            {
                this.VisibilityDom.EnsureMutualAwareness(eventArgs.Faction.League.FactionList.SelectMany(f => f.LeaderList),
                    eventArgs.NewLegalLeader);
            }
        }

        /// <summary>
        /// Same pairing as the legal-leader handler, applied to the new acting leader.
        /// </summary>
        public void HandleEvent(Entity entity, ActingLeaderChangedEventArgs eventArgs)
        {
            if (eventArgs.NewActingLeader != null && eventArgs.Faction.League != null)
            {
                this.VisibilityDom.EnsureMutualAwareness(eventArgs.Faction.League.FactionList.SelectMany(f => f.LeaderList),
                    eventArgs.NewActingLeader);
            }
        }
    }
}
