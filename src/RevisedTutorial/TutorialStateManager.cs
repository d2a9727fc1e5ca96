/*
 * Holds the tutorial's saved progress: unlocked locks, entities stored per data key, message types
 * already seen, and counters. Every query is gated on IsUsingTutorial, so a non-tutorial game
 * reads as fully unlocked and fully seen, and mutations are skipped. Lock changes and triggered
 * events are announced through C# events. The TutorialScripting instance created during
 * initialization listens to EventTriggered and fills missing data on demand. Initialization runs
 * from both the constructor and IInitializable.Initialize: it rebuilds the Game reference and the
 * scripting object, and creates the counters and seen-type collections when persistence has not
 * filled them.
 */
using System;
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Views;
using Telmetra.StarDynasties.Engine.Views.Views;

namespace Telmetra.StarDynasties.Engine.RevisedTutorial
{
    public class TutorialStateManager : IInitializable, IPersistable
    {
        #region Private Static Fields
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(TutorialStateManager));
        #endregion Private Static Fields

        #region Private Fields
        private Game Game;

        /// <summary>
        /// Not persisted; it is rebuilt on every InitializeInternal call.
        /// </summary>
        TutorialScripting Scripting;

        [PersistableField]
        private bool IsUsingTutorial;

        /// <summary>
        /// Exposes the set as IEnumerable for persistence; the setter copies the loaded values into
        /// a new HashSet, which drops duplicates.
        /// </summary>
        [PersistableProperty]
        private IEnumerable<TutorialLock> UnlockedLocks_PersistenceWrapper
        {
            get { return UnlockedLocks; }
            set { UnlockedLocks = new HashSet<TutorialLock>(value); }
        }
        private HashSet<TutorialLock> UnlockedLocks;

        [PersistableField]
        private PersistableDictionary<TutorialDataKey, Entity> TutorialEntities;

        [PersistableProperty("0.9.10.0d0")]
        private IEnumerable<Type> SeenMessageTypes_PersistenceWrapper
        {
            get { return SeenMessageTypes; }
            set { SeenMessageTypes = new HashSet<Type>(value); }
        }
        private HashSet<Type> SeenMessageTypes;

        [PersistableField("0.9.10.0d0")]
        private PersistableDictionary<TutorialCounter, int> TutorialCounters;
        #endregion Private Fields

        #region Public Fields
        /// <summary>
        /// Persisted here but not read or written by this class's own methods.
        /// </summary>
        [PersistableField]
        public Type CurrentlyShownMessageType;
        #endregion Public Fields

        public bool IsTutorialGame
        {
            get { return IsUsingTutorial; }
        }
        #region Constructors
        public TutorialStateManager(Game game, bool isUsingTutorial)
        {
            // InitializeInternal runs first and creates the counters, the seen types and the
            // scripting subscriber; the lines below then create the lock set and the entity
            // dictionary.
            this.InitializeInternal(game);

            this.IsUsingTutorial = isUsingTutorial;

            UnlockedLocks = new HashSet<TutorialLock>();
            TutorialEntities = new PersistableDictionary<TutorialDataKey, Entity>();
        }
        #endregion Constructors

        #region Public Methods
        /// <summary>
        /// Used after loading, when the persisted fields are already filled but Game and Scripting
        /// are not; each call builds a new TutorialScripting.
        /// </summary>
        void IInitializable.Initialize(Game game)
        {
            this.InitializeInternal(game);
        }

        public bool IsUnlocked(TutorialLock tutLock)
        {
            return !this.IsUsingTutorial || UnlockedLocks.Contains(tutLock);
        }

        public void Unlock(TutorialLock tutLock)
        {
            // Nothing happens outside a tutorial or when the lock is already unlocked, so
            // LockUnlocked fires only on an actual change.
            if (this.IsUsingTutorial && !UnlockedLocks.Contains(tutLock))
            {
                UnlockedLocks.Add(tutLock);
                Log.Debug("Unlocking " + tutLock);
                if (LockUnlocked != null)
                    LockUnlocked(tutLock);
            }
        }

        public void UnlockAll()
        {
            if (this.IsUsingTutorial)
            {
                Log.Debug("Unlocking all locks");
                // Goes through Unlock for every enum value, so LockUnlocked fires once for each
                // lock that was still locked.
                foreach (TutorialLock tutLock in Enum.GetValues(typeof(TutorialLock)))
                {
                    this.Unlock(tutLock);
                }
            }
        }

        public void Lock(TutorialLock tutLock)
        {
            // Remove returns false for a lock that was never unlocked, so LockLocked fires only
            // when a lock actually goes back to locked.
            if (this.IsUsingTutorial && UnlockedLocks.Remove(tutLock))
            {
                Log.Debug("Locking " + tutLock);
                if (LockLocked != null)
                    LockLocked(tutLock);
            }
        }

        /// <summary>
        /// Events are raised only in tutorial games, and this is the only path to
        /// TutorialScripting's handler.
        /// </summary>
        public void Trigger(TutorialEvent tutEvent)
        {
            if (this.IsUsingTutorial)
            {
                Log.Debug("Trigger " + tutEvent);
                if (EventTriggered != null)
                    EventTriggered(tutEvent);
            }
        }

        public EntityView GetTutorialData(TutorialDataKey key)
        {
            Entity entity;

            // A stored entity is returned as its view. Otherwise Scripting.TrySet may compute and
            // store one, which is why indexing TutorialEntities[key] after a true result finds the
            // key.
            if (TutorialEntities.TryGetValue(key, out entity))
            {
                return Game.ViewManager.GetEntityView(entity);
            }
            else
            {
                if (Scripting.TrySet(key))
                    return Game.ViewManager.GetEntityView(TutorialEntities[key]);
                else
                    return null;
            }
        }

        public void Increment(TutorialCounter counter)
        {
            if (IsUsingTutorial)
            {
                int value;
                // A counter with no entry starts at 1, so two calls take it from absent to 1 and
                // then to 2.
                if (TutorialCounters.TryGetValue(counter, out value))
                    value++;
                else
                    value = 1;

                TutorialCounters[counter] = value;
            }
        }

        public int GetValue(TutorialCounter counter)
        {
            // Outside a tutorial this returns 0; inside, TryGetValue also leaves 0 for a counter
            // that was never incremented.
            int value = 0;
            if (IsUsingTutorial)
                TutorialCounters.TryGetValue(counter, out value);

            return value;
        }

        /// <summary>
        /// Seen tracking is keyed by the type argument itself, and IsSeen reports true for every
        /// type in non-tutorial games.
        /// </summary>
        public void TrackSeen<T>()
        {
            if (IsUsingTutorial)
                SeenMessageTypes.Add(typeof(T));
        }

        public bool IsSeen<T>()
        {
            return !IsUsingTutorial || SeenMessageTypes.Contains(typeof(T));
        }

        /// <summary>
        /// Returns the raw entity without a view, and null when the key is absent, without asking
        /// TutorialScripting.
        /// </summary>
        internal Entity GetUnderlyingTutorialData(TutorialDataKey key)
        {
            Entity entity;
            TutorialEntities.TryGetValue(key, out entity);
            return entity;
        }

        internal void SetTutorialData(TutorialDataKey key, Entity entity)
        {
            // Null is ignored, so a key cannot be cleared here and any earlier entity stays
            // stored.
            if (entity != null)
                TutorialEntities[key] = entity;
        }

        internal void Reset()
        {
            // Turns the tutorial on and clears the locks and entities, but leaves the counters and
            // the seen message types as they were.
            IsUsingTutorial = true;
            UnlockedLocks.Clear();
            TutorialEntities.Clear();
        }


        #endregion Public Methods

        #region Event Declarations
        public event Action<TutorialLock> LockUnlocked;
        public event Action<TutorialLock> LockLocked;
        public event Action<TutorialEvent> EventTriggered;
        #endregion Event Declarations

        #region Private Methods
        private void InitializeInternal(Game game)
        {
            this.Game = game;

            Scripting = new TutorialScripting(game, this);

            // The null checks keep loaded counters and seen types while creating them for a new
            // game or when persistence left them unset.
            if (TutorialCounters == null)
                TutorialCounters = new PersistableDictionary<TutorialCounter, int>();

            if (SeenMessageTypes == null)
                SeenMessageTypes = new HashSet<Type>();
        }


        #endregion Private Methods
    }
}
