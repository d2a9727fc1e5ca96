/*
 * Tracks every event update that has no parent, so parentless updates stay reachable until they
 * are freed. Updates are created through Get, which records the roots. OnChangeParent keeps the
 * root list in step when an update gains or loses a parent. Trim disposes the roots that are no
 * longer referenced and drops them from the list. The root list is saved and restored through a
 * persistence property.
 */
using log4net;
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Diagnostics;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Evaluator
{
    internal class EventUpdateMemoryManager : IInitializable, IPersistable, ITelemetryReportSource
    {
        private Game Game;
        private int NumGets;

        public int NumRootUpdates { get { return RootUpdateList.Count; } }

        // Updates without a parent are tracked here until Trim disposes
        //  those that are no longer referenced.
        #region Root Updates
        private List<EventUpdate> RootUpdateList = new List<EventUpdate>();

        [PersistableProperty]
        private IEnumerable<EventUpdate> RootUpdateListPersistence
        {
            get { return RootUpdateList; }
            // Loading copies the saved sequence into a new list.
            set { RootUpdateList = new List<EventUpdate>(value); }
        }
        #endregion

        #region Constructors/Finalizers
        public EventUpdateMemoryManager(Game game)
        {
            Initialize(game);
        }
        #endregion

        #region Overrides

        #region IInitializable
        public void Initialize(Game game)
        {
            Game = game;
        }
        #endregion

        #region ITelemetryReportSource
        public LazyText GetTelemetryReport()
        {
            return LazyText.Get("Count of Root EventUpdates Tracked in Memory Manager: " + RootUpdateList.Count);
        }
        #endregion

        #endregion

        #region Public

        #region Get
        public EventUpdate Get(string updateName, EventUpdate parentUpdate, StoryAbstraction abstraction, ContextWhileOpen contextWhileOpen, StoryAbstraction defaultChildAbstraction)
        {
            ++NumGets;
            EventUpdate update = EventUpdate.Get(Game, updateName, parentUpdate, abstraction, contextWhileOpen, defaultChildAbstraction);

            // Only updates created without a parent are recorded as roots.
            if (update.ParentUpdate == null)
            {
                RootUpdateList.Add(update);
            }

            return update;
        }
        #endregion

        #region Trim
        public void Trim()
        {
            int numRemaining = 0;
            // Compacts in place: kept updates slide down to numRemaining, so order is preserved
            // and the tail is cut with one RemoveRange. Example: [A kept, B unreferenced, C kept]
            // disposes B, moves C to index 1 and removes one entry starting at index 2.
            for (int i = 0; i < RootUpdateList.Count; i++)
            {
                EventUpdate update = RootUpdateList[i];
                if (update.IsReferenced() == false)
                {
                    update.Dispose();
                    continue;
                }

                RootUpdateList[numRemaining] = update;
                ++numRemaining;
            }

            RootUpdateList.RemoveRange(numRemaining, RootUpdateList.Count - numRemaining);
        }
        #endregion

        #region OnChangeParent
        /// <summary>
        /// Expects update.ParentUpdate to already hold the new parent. Becoming parentless adds the
        /// update to the roots. Moving from no parent to a parent removes it. Moving between two
        /// parents leaves the list unchanged.
        /// </summary>
        public void OnChangeParent(EventUpdate update, EventUpdate prevParentUpdate)
        {
            if (update.ParentUpdate == null)
            {
                RootUpdateList.Add(update);
                return;
            }

            if (prevParentUpdate == null)
            {
                RootUpdateList.Remove(update);
            }
        }
        #endregion

        #endregion
    }
}
