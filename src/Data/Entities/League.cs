/*
 * Holds a league's name, its master faction and its member factions. Whenever the name or master
 * faction is set, it records a time-stamped snapshot of both, so callers can read them as they
 * stood at an earlier world time. Text rendering picks the current or the historical name, and
 * shows a placeholder unless the league is visible or visibility is forced. Changes to faction
 * membership are not snapshotted. VisibilityDom must be resolved by Loaded before AppendTo runs.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Views.Views;

namespace Telmetra.StarDynasties.Engine.Data.Entities
{
    internal class League : Entity, ITextAppendable
    {
        public const int MaxExpectedLeagues = 39;

        //############################################################################
        #region Properties

        [PersistableProperty]
        public string Name { get; private set; }

        [PersistableProperty]
        public Faction MasterFaction { get; private set; }

        /// <summary>
        /// Callers get a read-only view; membership changes only through AddFaction and
        /// RemoveFaction.
        /// </summary>
        public IList<Faction> FactionList { get { return _FactionList.AsReadOnly(); } }

        /// <summary>
        /// Persistence reads the live list and, on load, wraps the stored sequence in a fresh
        /// pooled list.
        /// </summary>
        [PersistableProperty]
        private IEnumerable<Faction> FactionList_Persistence { get { return _FactionList; } set { _FactionList = new PooledEnumeratorList<Faction>(value); } }

        #endregion

        //############################################################################
        #region Internal Constructor

        internal League(Game game)
            : base(game)
        {
            // Resolves VisibilityDom at construction, so a newly built league can render text at
            // once.
            Loaded();
        }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            // Both null and empty names fall back to the placeholder.
            if (!string.IsNullOrEmpty(Name))
            {
                return Name;
            }

            return "Unnamed League";
        }

        #endregion

        //############################################################################
        #region ITextAppendable implementation

        internal override void Loaded()
        {
            VisibilityDom = Game.Domains.Get<VisibilityDom>();
        }

        void ITextAppendable.AppendTo(LazyText text, TextContext context)
        {
            string name;

            // With no time given the current name is shown; otherwise the name from the snapshot
            // in force at that time. In both cases visibility is judged on the league as it is
            // now, not as it was then.
            if (context.AtTime == null)
            {
                name = (context.ForceVisibility || VisibilityDom.IsVisible(this) ? Name : "an unknown league");
            }
            else
            {
                name = (context.ForceVisibility || VisibilityDom.IsVisible(this) ? SnapshotCollection.GetAtTime(context.AtTime).Name : "an unknown league");
            }

            // The rendered name is paired with the league's view through the pooled text element.
            text.Append(PooledTextElement.Get(name, Game.ViewManager.GetView<LeagueView>(this)));
        }

        #endregion

        //############################################################################
        #region Internal Logic

        internal void SetName(string name)
        {
            Name = name;
            // Each setter stores a snapshot at the current world time, which
            // GetMasterFactionAtTime and historical text rendering depend on.
            TakeHistoricalSnapshot();
        }

        internal void SetMasterFaction(Faction faction)
        {
            MasterFaction = faction;
            TakeHistoricalSnapshot();
        }

        internal Faction GetMasterFactionAtTime(WorldTime atTime)
        {
            return SnapshotCollection.GetAtTime(atTime).MasterFaction;
        }

        /// <summary>
        /// If the faction is master now, the current time is the answer; otherwise the snapshot
        /// history is searched for the last time it was master.
        /// </summary>
        internal WorldTime GetLastTimeWhenMasterFactionWas(Faction faction)
        {
            if (MasterFaction == faction)
            {
                return Game.Galaxy.CurrentTime;
            }

            return SnapshotCollection.GetLastTimeWhen(l => l.MasterFaction == faction);
        }

        /// <summary>
        /// Adding or removing factions records no snapshot, so historical lookups never reflect
        /// membership.
        /// </summary>
        internal void AddFaction(Faction faction)
        {
            _FactionList.Add(faction);
        }

        internal void RemoveFaction(Faction faction)
        {
            _FactionList.Remove(faction);
        }
        #endregion

        //############################################################################
        #region Private members

        [PersistableField]
        private SnapshotCollection<LeagueSnapshot> SnapshotCollection = new SnapshotCollection<LeagueSnapshot>(nonDefaultConstructer: true);

        private PooledEnumeratorList<Faction> _FactionList = new PooledEnumeratorList<Faction>();
        private VisibilityDom VisibilityDom;

        private void TakeHistoricalSnapshot()
        {
            // The snapshot captures the current Name and MasterFaction, so later setter calls
            // leave it unchanged.
            SnapshotCollection.AddAtTime(Game.Galaxy.CurrentTime, new LeagueSnapshot(this));
        }
        #endregion

        //############################################################################
        #region Internal Helper Classes
        /// <summary>
        /// Represents a snapshot of a League at a specific time.
        /// </summary>
        internal class LeagueSnapshot : IPersistable
        {
            [PersistableProperty]
            public string Name { get; private set; }

            [PersistableProperty]
            public Faction MasterFaction { get; private set; }

            /// <summary>
            /// Only name and master faction are captured; faction membership is not part of a
            /// snapshot.
            /// </summary>
            public LeagueSnapshot(League league)
            {
                MasterFaction = league.MasterFaction;
                Name = league.Name;
            }

            /// <summary>
            /// Returns a <see cref="System.String" /> that represents this instance.
            /// </summary>
            /// <returns>
            /// A <see cref="System.String" /> that represents this instance.
            /// </returns>
            public override string ToString()
            {
                // Formats as the name, a comma, then the master faction, or a bare trailing comma
                // when there is no master faction.
                return Name + ","
                    + (MasterFaction == null ? "" : MasterFaction.ToString());
            }
        }
        #endregion
    }
}
