/*
 * Keeps a rolling record of a character's recent masters and the world time at which each one took
 * over, so callers can ask how long ago a given master started or stopped being master. The two
 * private lists are parallel: entry i in each describes the same change, and that master held the
 * role until the time stored at i + 1, or until now for the newest entry. OnAttach creates the
 * lists if they were not already set, for example by persistence, and OnEnable records the current
 * master. OnStart subscribes to master-change events, and each event appends one more entry.
 */
using System;
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Diagnostics;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Core.Events;
using Telmetra.StarDynasties.Engine.Persistence;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Components
{
    [AttachOnEnable(typeof(Character), true)]
    [DetachOnDisable]
    [ModifyInNextMajorRelease]
    internal class CharacterMasterHistory : CharacterComponent, IPersistable, IEntityEventSubscriber<CharacterMasterChangedEventArgs>
    {
        /// <summary>
        /// Returned when a master is not in the history, and used as the upper bound on every
        /// result, so callers never see more than ten years.
        /// </summary>
        public const float MaxTimeHorizonYears = 10f;
        /// <summary>
        /// The history is trimmed so it never holds more than this many entries after an append.
        /// </summary>
        private const int MaxHistoryItems = 10;

        /// <summary>
        /// MasterList[i] became master at BecomeMasterAtTimeList[i]; both lists must stay the same
        /// length for the index pairing to hold.
        /// </summary>
        private List<Character> MasterList;
        private List<WorldTime> BecomeMasterAtTimeList;

        [PersistableProperty("0.9.1.0")]
        private IEnumerable<Character> MasterList_Persistence
        {
            get { return MasterList; }
            // The loaded sequence is copied into a new list that this component then owns and
            // appends to.
            set { MasterList = new List<Character>(value); }
        }

        [PersistableProperty("0.9.1.0")]
        private IEnumerable<WorldTime> BecomeMasterAtTimeList_Persistence
        {
            get { return BecomeMasterAtTimeList; }
            set { BecomeMasterAtTimeList = new List<WorldTime>(value); }
        }

        public override void OnAttach()
        {
            base.OnAttach();

            // Only MasterList is checked, because the two lists are created and trimmed together.
            if (MasterList == null)
            {
                MasterList = new List<Character>();
                BecomeMasterAtTimeList = new List<WorldTime>();
            }
        }

        public override void OnEnable()
        {
            base.OnEnable();

            // Seeds the history with the master at enable time, so a later change event has a
            // predecessor to measure from.
            UpdateHistory(Game.Domains.Get<CoreDom>().Traversal.GetMaster(Character));
        }

        public override void OnStart()
        {
            base.OnStart();

            Character.Get<CharacterMasterChangedEvent>().SubscribeSafe(this);
        }

        /// <summary>
        /// Returns how many years ago the most recent tenure of master ended, or 0 if master is
        /// still the newest entry. With masters [A, B], start times [t0, t5] and now t8, asking for
        /// A takes B's start time t5 as A's end and returns the years between t5 and t8.
        /// </summary>
        public float GetYearsSinceMasterWas(Character master)
        {
            WorldTime time = null;

            // Scanning from the newest entry means that a master who appears more than once is
            // measured by their latest tenure.
            for (int i = MasterList.Count - 1; i >= 0; i--)
            {
                if (MasterList[i] == master)
                {
                    time = i == MasterList.Count - 1 ? Game.Galaxy.CurrentTime : BecomeMasterAtTimeList[i + 1];
                    break;
                }
            }

            if (time == null)
            {
                return MaxTimeHorizonYears;
            }

            return Math.Min(MaxTimeHorizonYears, TimeDom.TicksToYears(Game.Galaxy.CurrentTime.Tick - time.Tick));
        }

        /// <summary>
        /// Returns the years since the most recent time master took over, capped at
        /// MaxTimeHorizonYears, or that cap if master is not in the history.
        /// </summary>
        public float GetYearsSinceMasterBecame(Character master)
        {
            for (int i = MasterList.Count - 1; i >= 0; i--)
            {
                if (MasterList[i] == master)
                {
                    return Math.Min(MaxTimeHorizonYears,
                        TimeDom.TicksToYears(Game.Galaxy.CurrentTime.Tick - BecomeMasterAtTimeList[i].Tick));
                }
            }

            return MaxTimeHorizonYears;
        }

        void IEntityEventSubscriber<CharacterMasterChangedEventArgs>.HandleEvent(Entity entity,
            CharacterMasterChangedEventArgs eventArgs)
        {
            UpdateHistory(eventArgs.NewMaster);
        }

        private void UpdateHistory(Character newMaster)
        {
            // Removes enough of the oldest entries that the append below leaves exactly
            // MaxHistoryItems: with 10 entries, 10 - 10 + 1 = 1 is removed and the new one brings
            // the count back to 10.
            if (MasterList.Count >= MaxHistoryItems)
            {
                MasterList.RemoveRange(0, MasterList.Count - MaxHistoryItems + 1);
                BecomeMasterAtTimeList.RemoveRange(0, BecomeMasterAtTimeList.Count - MaxHistoryItems + 1);
            }

            MasterList.Add(newMaster);
            BecomeMasterAtTimeList.Add(Game.Galaxy.CurrentTime);
        }
    }
}
