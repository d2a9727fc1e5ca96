/*
 * Keeps a per-character history of what that character did so AI logic can ask how long ago
 * something happened. Two oldest-first lists are kept. ActionTakenList stores each action with its
 * WorldTime, and _ActionRecordList stores typed records with a tick. Trim drops entries more than
 * MaxAgeInYearsToKeep years old from both. The query methods scan newest to oldest for the first
 * match, take its age in ticks from the galaxy's current time, and convert it to years;
 * int.MaxValue stands for "never found".
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Persistence;

namespace Telmetra.StarDynasties.Engine.AI
{
    /// <summary>
    /// Base for typed history records; it is pooled and persistable, and subclasses set Tick
    /// through the Initialize methods.
    /// </summary>
    class CharacterActionRecord : DisposablePooledObject, IPersistable, System.IEquatable<CharacterActionRecord>
    {
        [PersistableProperty]
        public int Tick { get; private set; }

        protected CharacterActionRecord()
        {
        }

        protected CharacterActionRecord InitializeCharacterActionRecord(int tick)
        {
            this.Tick = tick;
            return this;
        }

        protected CharacterActionRecord InitializeCharacterActionRecord(WorldTime time)
        {
            return InitializeCharacterActionRecord(time.Tick);
        }

        /// <summary>
        /// Compares only runtime type and ignores Tick, so any two records of the same subclass are
        /// equal; lookups therefore find the latest record of a given kind.
        /// </summary>
        public bool Equals(CharacterActionRecord other)
        {
            return (other != null) && other.GetType() == this.GetType();
        }
    }

    [System.Reflection.Obfuscation(Exclude = true, ApplyToMembers = false)]
    [AttachOnEnable(typeof(Character))]
    [DetachOnDisable]
    class CharacterActionHistory : CharacterComponent, IPersistable, ITrimmable
    {
        public const int MaxAgeInYearsToKeep = 5;

        /// <summary>
        /// Set in OnAttach; Trim depends on it.
        /// </summary>
        TimeDom Time;

        /// <summary>
        /// Created lazily by TrackActionTaken and set back to null when Trim empties it, so every
        /// reader checks for null.
        /// </summary>
        [PersistableField]
        private PersistableList<ActionTakenRecord> ActionTakenList;

        /// <summary>
        /// Read-only view over _ActionRecordList, created in OnAttach.
        /// </summary>
        public IList<CharacterActionRecord> ActionRecordList { get; private set; }
        List<CharacterActionRecord> _ActionRecordList;

        [PersistableProperty]
        private IEnumerable<CharacterActionRecord> ActionRecordList_Persistence
        {
            get { return _ActionRecordList; }
            set
            {
                // Copies the restored sequence into a new list.
                _ActionRecordList = new List<CharacterActionRecord>(value);
            }
        }

        public override void OnAttach()
        {
            this.Time = Game.Domains.Get<TimeDom>();
            // The list may already have been restored from persistence, so a new one is made only
            // when absent.
            if (_ActionRecordList == null)
            {
                _ActionRecordList = new List<CharacterActionRecord>();
            }
            ActionRecordList = _ActionRecordList.AsReadOnly();
        }

        public void Trim()
        {
            // Entries at or after this time are kept.
            var retainCutoffTime = Time.GetTimeWithDelta(-MaxAgeInYearsToKeep);

            if (ActionTakenList != null && ActionTakenList.Count > 0)
            {
                // Entries are appended in time order, so the first one inside the window marks
                // where the old prefix ends. Example: entries at years 1, 3 and 8 with a cutoff at
                // year 4 give index 2, and the first two are removed.
                var removalCutoff = ActionTakenList.FindIndex(a => a.WorldTime.IsLaterThanOrTheSame(retainCutoffTime));
                // No entry inside the window means every entry is old.
                if (removalCutoff < 0) removalCutoff = ActionTakenList.Count;
                if (removalCutoff >= 1)
                {
                    if (removalCutoff == ActionTakenList.Count)
                    {
                        // Dropped entirely rather than emptied; TrackActionTaken recreates it on
                        // the next action.
                        ActionTakenList = null;
                    }
                    else
                    {
                        ActionTakenList.RemoveRange(0, removalCutoff);
                    }
                }
            }

            // Starts at Count so that, if no record is recent enough, all of them are removed.
            var index = _ActionRecordList.Count;
            for (int i = 0; i < _ActionRecordList.Count; i++)
            {
                if (_ActionRecordList[i].Tick >= retainCutoffTime.Tick)
                {
                    index = i;
                    break;
                }
            }
            if (index > 0)
            {
                _ActionRecordList.RemoveRange(0, index);
            }
        }

        public void TrackActionTaken(ICharacterAction action)
        {
            if (ActionTakenList == null)
            {
                ActionTakenList = new PersistableList<ActionTakenRecord>();
            }
            ActionTakenList.Add(new ActionTakenRecord(action, this.Game.Galaxy.CurrentTime));
        }

        public void TrackActionRecord(CharacterActionRecord record)
        {
            _ActionRecordList.Add(record);
        }

        /// <summary>
        /// Returns a very large number of years when the action was never found, because the tick
        /// count is then int.MaxValue.
        /// </summary>
        public float GetYearsSinceExact(ICharacterAction action, bool ignoreVeryLastActionTaken = false)
        {
            return TimeDom.TicksToYears(GetTicksSinceExact(action, ignoreVeryLastActionTaken));
        }

        public float GetYearsSinceSubset(ICharacterAction action, bool ignoreVeryLastActionTaken = false)
        {
            return TimeDom.TicksToYears(GetTicksSinceSubset(action, ignoreVeryLastActionTaken));
        }

        public float GetYearsSince(System.Func<ICharacterAction, bool> predicate, bool ignoreVeryLastActionTaken = false)
        {
            return TimeDom.TicksToYears(GetTicksSince(predicate, ignoreVeryLastActionTaken));
        }

        public float GetYearsSince(CharacterActionRecord record)
        {
            return TimeDom.TicksToYears(GetTicksSince(record));
        }

        public float GetYearsSince(System.Func<CharacterActionRecord, bool> predicate)
        {
            return TimeDom.TicksToYears(GetTicksSince(predicate));
        }

        int GetTicksSinceExact(ICharacterAction action, bool ignoreVeryLastActionTaken)
        {
            var ticksSinceLastTaken = int.MaxValue;
            if (ActionTakenList != null)
            {
                var curTime = this.Game.Galaxy.CurrentTime;
                // Starts at the newest entry, or one before it when ignoreVeryLastActionTaken is
                // set; e.g. Count 5 starts at 3. A list of one entry then skips the loop.
                for (int i = ActionTakenList.Count - (ignoreVeryLastActionTaken ? 2 : 1); i >= 0; i--)
                {
                    // Entries stamped later than the current time are skipped, which keeps the
                    // tick difference non-negative.
                    if (action.Equals(ActionTakenList[i].Action) && curTime.IsLaterThanOrTheSame(ActionTakenList[i].WorldTime))
                    {
                        ticksSinceLastTaken = curTime.Tick - ActionTakenList[i].WorldTime.Tick;
                        break;
                    }
                }
            }
            return ticksSinceLastTaken;
        }

        int GetTicksSinceSubset(ICharacterAction action, bool ignoreVeryLastActionTaken)
        {
            var ticksSinceLastTaken = int.MaxValue;
            if (ActionTakenList != null)
            {
                var curTime = this.Game.Galaxy.CurrentTime;
                for (int i = ActionTakenList.Count - (ignoreVeryLastActionTaken ? 2 : 1); i >= 0; i--)
                {
                    // Matches any recorded action for which the given action is a subset, instead
                    // of exact equality.
                    if (action.IsSubsetOf(ActionTakenList[i].Action) && curTime.IsLaterThanOrTheSame(ActionTakenList[i].WorldTime))
                    {
                        ticksSinceLastTaken = curTime.Tick - ActionTakenList[i].WorldTime.Tick;
                        break;
                    }
                }
            }
            return ticksSinceLastTaken;
        }

        int GetTicksSince(System.Func<ICharacterAction, bool> predicate, bool ignoreVeryLastActionTaken)
        {
            var ticksSinceLastTaken = int.MaxValue;
            if (ActionTakenList != null)
            {
                var curTime = this.Game.Galaxy.CurrentTime;
                for (int i = ActionTakenList.Count - (ignoreVeryLastActionTaken ? 2 : 1); i >= 0; i--)
                {
                    // The caller's predicate decides the match; the time check still applies.
                    if (predicate.Invoke(ActionTakenList[i].Action) && curTime.IsLaterThanOrTheSame(ActionTakenList[i].WorldTime))
                    {
                        ticksSinceLastTaken = curTime.Tick - ActionTakenList[i].WorldTime.Tick;
                        break;
                    }
                }
            }
            return ticksSinceLastTaken;
        }

        /// <summary>
        /// Uses record's type-only Equals, so this is the age of the newest record of the same
        /// subclass.
        /// </summary>
        int GetTicksSince(CharacterActionRecord record)
        {
            var ticksSinceLastTaken = int.MaxValue;
            for (int i = _ActionRecordList.Count - 1; i >= 0; i--)
            {
                if (_ActionRecordList[i].Equals(record))
                {
                    ticksSinceLastTaken = this.Game.Galaxy.CurrentTime.Tick - _ActionRecordList[i].Tick;
                    break;
                }
            }
            return ticksSinceLastTaken;
        }

        int GetTicksSince(System.Func<CharacterActionRecord, bool> predicate)
        {
            // Unlike the action queries, record queries have no time check and no option to skip
            // the newest entry.
            var ticksSinceLastTaken = int.MaxValue;
            for (int i = _ActionRecordList.Count - 1; i >= 0; i--)
            {
                if (predicate.Invoke(_ActionRecordList[i]))
                {
                    ticksSinceLastTaken = this.Game.Galaxy.CurrentTime.Tick - _ActionRecordList[i].Tick;
                    break;
                }
            }
            return ticksSinceLastTaken;
        }

        /// <summary>
        /// One entry of ActionTakenList: the action and the world time at which it was tracked.
        /// </summary>
        class ActionTakenRecord : IPersistable
        {
            [PersistableProperty]
            public ICharacterAction Action { get; private set; }

            [PersistableProperty]
            public WorldTime WorldTime { get; private set; }

            public ActionTakenRecord(ICharacterAction action, WorldTime worldTime)
            {
                this.Action = action;
                this.WorldTime = worldTime;
            }
        }
    }
}
