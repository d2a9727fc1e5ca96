/*
 * Keeps the legal and acting leaders of each faction in a league aware of the leaders of factions
 * that the league's master faction is explicitly at war with. The full pass calls the private
 * EnsureCorrect(league) for every league. The six subscriptions made in the constructor handle
 * single changes: a leader swap, a faction joining a league, a new master faction, a finished
 * faction merge, or a war start. Leader and league-join handlers touch only the changed leader or
 * faction, while master-faction and merge events rerun the per-league pass.
 */
using log4net;
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Simulation.Core.Events;
using Telmetra.StarDynasties.Engine.Simulation.Politics;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Events;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Wars;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Wars.Components;
using System.Linq;

namespace Telmetra.StarDynasties.Engine.Simulation.Visibility.Rules
{
    /// <summary>
    /// Rule that ensures leaders on the same league are aware of enemy leaders they may
    /// possibly encounter during a war.
    /// </summary>
    internal class LeadersAwareOfLeagueEnemyLeaders : VisibilityRule,
        IEntityEventSubscriber<LegalLeaderChangedEventArgs>,
        IEntityEventSubscriber<ActingLeaderChangedEventArgs>,
        IEntityEventSubscriber<FactionLeagueChangedEventArgs>,
        IEntityEventSubscriber<MasterFactionChangedEventArgs>,
        IEntityEventSubscriber<FactionMergePostEventArgs>,
        IEntityEventSubscriber<War>
    {
        /// <summary>
        /// Debug output below runs only when this flag and the logger's debug level are both on, so
        /// while the flag is false the string building in EnsureCorrect(league) is skipped.
        /// </summary>
        private static readonly bool IsTraceLoggingEnabled = false;
        private static ILog Log = LogManager.GetLogger(typeof(LeadersAwareOfLeagueEnemyLeaders));
        /// <summary>
        /// Resolved in the constructor before subscribing, because the merge and war-start events
        /// live on these domains rather than on CoreDom.
        /// </summary>
        private WarDom WarDom;
        private PoliticsDom PoliticsDom;

        public LeadersAwareOfLeagueEnemyLeaders(Game game)
            : base(game)
        {
            this.WarDom = Game.Domains.Get<WarDom>();
            this.PoliticsDom = Game.Domains.Get<PoliticsDom>();
            this.CoreDom.EdgeChanges.LegalLeaderChangedEvent.Subscribe(this);
            this.CoreDom.EdgeChanges.ActingLeaderChangedEvent.Subscribe(this);
            this.CoreDom.EdgeChanges.FactionLeagueChangedEvent.Subscribe(this);
            this.CoreDom.EdgeChanges.MasterFactionChangedEvent.Subscribe(this);
            this.PoliticsDom.FactionMergePostEvent.Subscribe(this);
            this.WarDom.WarStartedEvent.Subscribe(this);
        }

        /// <summary>
        /// Re-evaluates one league at a time; leagues that are not enabled are skipped inside the
        /// per-league overload.
        /// </summary>
        public override void EnsureCorrect()
        {
            foreach (League league in Game.Galaxy.LeagueList)
            {
                EnsureCorrect(league);
            }
        }

        /// <summary>
        /// The new legal leader learns of every leader of every faction opposing the master faction
        /// across its explicit wars. The flattened SelectMany means two wars against factions with
        /// 2 and 3 leaders give 5 targets. A null leader, no league or no master faction means
        /// nothing is done.
        /// </summary>
        public void HandleEvent(Entity entity, LegalLeaderChangedEventArgs eventArgs)
        {
            if (eventArgs.NewLegalLeader != null && eventArgs.Faction.League != null
                && eventArgs.Faction.League.MasterFaction != null)
            {
                League league = eventArgs.Faction.League;
                this.VisibilityDom.EnsureAwarenessOf(eventArgs.NewLegalLeader,
                    league.MasterFaction.Get<FactionWars>().ExplicitWars
                        .SelectMany(w => w.GetOpposingFaction(league.MasterFaction).LeaderList));
            }
        }

        /// <summary>
        /// Mirrors the legal-leader handler for the acting leader, with the same three guards.
        /// </summary>
        public void HandleEvent(Entity entity, ActingLeaderChangedEventArgs eventArgs)
        {
            if (eventArgs.NewActingLeader != null && eventArgs.Faction.League != null
                && eventArgs.Faction.League.MasterFaction != null)
            {
                League league = eventArgs.Faction.League;
                this.VisibilityDom.EnsureAwarenessOf(eventArgs.NewActingLeader,
                    league.MasterFaction.Get<FactionWars>().ExplicitWars
                        .SelectMany(w => w.GetOpposingFaction(league.MasterFaction).LeaderList));
            }
        }

        /// <summary>
        /// Only a side whose faction is a league master spreads awareness: all leaders of that
        /// master's league learn the opposing faction's own leaders. If both sides are masters,
        /// both blocks run, one per direction.
        /// </summary>
        public void HandleEvent(Entity entity, War war)
        {
            if (war.AttackingFaction.IsMasterFaction())
            {
                this.VisibilityDom.EnsureAwarenessOf(
                    war.AttackingFaction.League.FactionList.SelectMany(f => f.LeaderList),
                    war.DefendingFaction.LeaderList);
            }

            if (war.DefendingFaction.IsMasterFaction())
            {
                this.VisibilityDom.EnsureAwarenessOf(
                    war.DefendingFaction.League.FactionList.SelectMany(f => f.LeaderList),
                    war.AttackingFaction.LeaderList);
            }
        }

        /// <summary>
        /// A faction joining a league that has a master gets all its leaders made aware of the
        /// opponents in each of the master's wars, one call per war. A null NewLeague grants
        /// nothing.
        /// </summary>
        public void HandleEvent(Entity entity, FactionLeagueChangedEventArgs eventArgs)
        {
            if (eventArgs.NewLeague != null)
            {
                if (eventArgs.NewLeague.MasterFaction != null)
                {
                    foreach (War war in eventArgs.NewLeague.MasterFaction.Get<FactionWars>().ExplicitWars)
                    {
                        this.VisibilityDom.EnsureAwarenessOf(eventArgs.Faction.LeaderList,
                            war.GetOpposingFaction(eventArgs.NewLeague.MasterFaction).LeaderList);
                    }
                }
            }
        }

        public void HandleEvent(Entity entity, MasterFactionChangedEventArgs eventArgs)
        {
            // New master faction - make sure leaders are aware of one another, if possible
            if (eventArgs.NewMasterFaction != null)
            {
                EnsureCorrect(eventArgs.League);
            }
        }

        /// <summary>
        /// A merge triggers the league pass only when the surviving faction is a league master.
        /// </summary>
        public void HandleEvent(Entity entity, FactionMergePostEventArgs eventArgs)
        {
            if (eventArgs.MasterFaction.IsMasterFaction())
            {
                if (IsTraceLoggingEnabled && Log.IsDebugEnabled) Log.Debug("Consuming FactionMergePostEvent, triggering visibility check");
                EnsureCorrect(eventArgs.MasterFaction.League);
            }
            else
            {
                if (IsTraceLoggingEnabled && Log.IsDebugEnabled) Log.Debug("Consumed FactionMergePostEvent, no visibility check");
            }
        }

        /// <summary>
        /// Uses only each opposing faction's legal and acting leader, not its whole leader list,
        /// and pairs them with each league faction's legal and acting leader in four calls. For
        /// example, 3 league factions and 2 master wars give 2 × 3 × 4 = 24 calls.
        /// </summary>
        private void EnsureCorrect(League league)
        {
            if (league.IsEnabled)
            {
                foreach (War war in league.MasterFaction.Get<FactionWars>().ExplicitWars)
                {
                    Faction opponentFaction = war.GetOpposingFaction(league.MasterFaction);
                    Character opposingLegalLeader = opponentFaction.GetLegalLeader();
                    Character opposingActingLeader = opponentFaction.GetActingLeader();
                    for (int i = 0; i < league.FactionList.Count; i++)
                    {
                        Character legalLeader = league.FactionList[i].GetLegalLeader();
                        Character actingLeader = league.FactionList[i].GetActingLeader();
                        // All four pairings are made, so a faction whose legal and acting leaders
                        // differ has both of them learn of both opposing leaders.
                        this.VisibilityDom.EnsureAwarenessOf(legalLeader, opposingLegalLeader);
                        this.VisibilityDom.EnsureAwarenessOf(legalLeader, opposingActingLeader);
                        this.VisibilityDom.EnsureAwarenessOf(actingLeader, opposingLegalLeader);
                        this.VisibilityDom.EnsureAwarenessOf(actingLeader, opposingActingLeader);

                        if (IsTraceLoggingEnabled && Log.IsDebugEnabled) Log.Debug("Confirmed visibility between " + legalLeader + "/" + actingLeader + " (" + league.FactionList[i] + ") and " + opposingLegalLeader + "/" + opposingActingLeader + " (" + opponentFaction + ")");
                    }
                }
            }
        }
    }
}
