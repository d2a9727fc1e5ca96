/*
 * Collects debug-only commands and runs them against the game simulation. Do and
 * QueueSpecificAction fill two locked queues, which CheckDoDebugEvents drains. DoOnCurrentThread
 * and DoSpecificAction run a command at once, but only while Game.IsStatic is true. Every command
 * that runs ends in OnDebugEventTriggered, which marks the game static and raises
 * DebugEventTriggered. Debug menu entries come from factory components on an entity: the Get
 * methods collect them with Entity.AppendAll and flatten their DebugAction or DebugGetData lists.
 * DebugRandom wraps System.Random and logs every value it hands out.
 */
using System;
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.AI;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Simulation.StoryEvents;
using log4net;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Views;
using Telmetra.StarDynasties.Engine.Views.Views;
using System.Linq;

namespace Telmetra.StarDynasties.Engine.Diagnostics
{
    public class DebugManager
    {
        public const DebugVisibility ConsoleVisibilityLevel = DebugVisibility.Public;
        private readonly Game Game;
        /// <summary>
        /// Character actions queued by QueueSpecificAction; CheckDoDebugEvents drains this queue
        /// before DebugActionQueue. The queue object is also its own lock.
        /// </summary>
        private readonly Queue<ICharacterAction> SpecificActionQueue = new Queue<ICharacterAction>();
        /// <summary>
        /// Debug actions queued by Do; the queue object is also its own lock, separate from
        /// SpecificActionQueue's.
        /// </summary>
        private readonly Queue<DebugAction> DebugActionQueue = new Queue<DebugAction>();

        /// <summary>
        /// Raised after each debug or specific action is resolved, once the game has been marked
        /// static.
        /// </summary>
        public event Action DebugEventTriggered;
        public bool IsDebugMode { get; set; }

        internal DebugManager(Game game)
        {
            Game = game;
        }

        /// <summary>
        /// Each queue is checked under its own lock, so the answer can be stale as soon as it is
        /// returned if another thread enqueues or drains.
        /// </summary>
        public bool AreDebugActionsQueued
        {
            get
            {
                lock (SpecificActionQueue)
                {
                    if (SpecificActionQueue.Count > 0)
                        return true;
                }

                lock (DebugActionQueue)
                {
                    if (DebugActionQueue.Count > 0)
                        return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Marks character as being known by the player. Pretty sweet eh?
        /// </summary>
        public void EnsureAwarenessOf(CharacterView character)
        {
            Game.Domains.Get<VisibilityDom>().EnsureAwarenessOf(Game.PlayerCharacter, character.Character);
        }

        public void EnsureAwarenessOf(HouseView house)
        {
            Game.Domains.Get<VisibilityDom>().EnsureAwarenessOf(house.House);
        }

        public void EnsureAwarenessOf(StarSystemView starSystem)
        {
            Game.Domains.Get<VisibilityDom>().EnsureAwarenessOf(starSystem.StarSystem);
        }

        public void EnsureAwarenessOf(FactionView faction)
        {
            Game.Domains.Get<VisibilityDom>().EnsureAwarenessOf(faction.Faction);
        }

        public void EnsureAwarenessOf(LeagueView league)
        {
            Game.Domains.Get<VisibilityDom>().EnsureAwarenessOf(league.League);
        }

        /// <summary>
        /// The action is only queued here; it runs later on whichever thread calls
        /// CheckDoDebugEvents.
        /// </summary>
        public void Do(DebugAction debugAction)
        {
            lock (DebugActionQueue)
            {
                DebugActionQueue.Enqueue(debugAction);
                // In story mode the game may be waiting on a ChooseYourNextActionDecision. Adding
                // and selecting an empty pass choice answers that decision, and
                // CurrentUpdateOrDecisionSeen is then called so the queued action is not left
                // behind it.
                if (Game.IsInStoryMode && (Game.CurrentPlayerDecision.Decision is ChooseYourNextActionDecision))
                {
                    var choice = new DecisionChoice(Game, "StoryMode.PassAction", () => { }, null);
                    Game.CurrentPlayerDecision.Decision.AddChoice(choice);
                    Game.CurrentPlayerDecision.Decision.SetChoice(choice);
                    Game.CurrentUpdateOrDecisionSeen();
                }
            }
        }

        /// <summary>
        /// Runs the action only while the game is static; otherwise it is dropped, not queued.
        /// </summary>
        public void DoOnCurrentThread(DebugAction debugAction)
        {
            if (Game.IsStatic)
                DoDebugAction(debugAction);
        }

        internal IEnumerable<DebugAction> GetDebugActions(Entity entity, DebugVisibility maxVis = DebugVisibility.Public)
        {
            var vis = (DebugVisibility)Math.Min(0, (int) maxVis);
            // AppendAll with no list argument returns a pooled list. That list goes back to the
            // pool when the using block ends, so results are copied with ToList before the block
            // exits.
            using (var debugActionFactories = (PooledList<IDebugActionFactory>) entity.AppendAll<IDebugActionFactory>())
            {
                var list = new List<DebugAction>();
                list.AddRange(debugActionFactories.SelectMany(f => f.GetDebugActions()).Where(d => d.Visibility <= vis).ToList());
                return list;
            }
        }

        /// <summary>
        /// Unlike GetDebugActions, no visibility filter is applied to story-event entries.
        /// </summary>
        internal IEnumerable<DebugAction> GetStoryEvents(Entity entity)
        {
            using (var storyEventFactories = (PooledList<IStoryEventFactory>) entity.AppendAll<IStoryEventFactory>())
            {
                var list = new List<DebugAction>();
                list.AddRange(storyEventFactories.SelectMany(f => f.GetDebugActions()).ToList());
                return list;
            }
        }

        /// <summary>
        /// Asks each target-aware factory on the entity for actions aimed at otherEntity. The
        /// results are materialized before the pooled list is disposed.
        /// </summary>
        internal IEnumerable<DebugAction> GetDebugActions(Entity entity, Entity otherEntity, DebugVisibility maxVis = DebugVisibility.Public)
        {
            var vis = (DebugVisibility)Math.Min(0, (int)maxVis);
            using (var debugActionFactories = (PooledList<IDebugActionWithTargetFactory>) entity.AppendAll<IDebugActionWithTargetFactory>())
                return debugActionFactories.SelectMany(f => f.GetDebugActions(otherEntity)).Where(d => d.Visibility <= vis).ToList();
        }

        internal IEnumerable<DebugGetData> GetDebugGetDatas(Entity entity, DebugVisibility maxVis = DebugVisibility.Public)
        {
            var vis = (DebugVisibility)Math.Min(0, (int)maxVis);
            using (var debugActionFactories = (PooledList<IDebugGetDataFactory>) entity.AppendAll<IDebugGetDataFactory>())
                return debugActionFactories.SelectMany(f => f.GetDebugGetDatas()).Where(d => d.Visibility <= vis).ToList();
        }

        internal IEnumerable<DebugGetData> GetDebugGetDatas(Entity entity, Entity otherEntity, DebugVisibility maxVis = DebugVisibility.Public)
        {
            var vis = (DebugVisibility)Math.Min(0, (int)maxVis);
            using (var debugActionFactories = (PooledList<IDebugGetDataWithTargetFactory>) entity.AppendAll<IDebugGetDataWithTargetFactory>())
                return debugActionFactories.SelectMany(f => f.GetDebugGetDatas(otherEntity)).Where(d => d.Visibility <= vis).ToList();
        }

        /// <summary>
        /// Drains both queues until both are empty and returns true if anything ran. Each pass
        /// tries a specific action first. If none was queued or it fails IsValid, the pass falls
        /// through to one debug action, so an invalid specific action is discarded.
        /// </summary>
        internal bool CheckDoDebugEvents()
        {
            bool ret = false;

            while (true)
            {
                ICharacterAction specificAction = null;
                DebugAction debugAction;

                // The locks are held only while dequeuing, so other threads can keep enqueuing
                // while an action resolves.
                lock (SpecificActionQueue)
                {
                    if (SpecificActionQueue.Count > 0)
                        specificAction = SpecificActionQueue.Dequeue();
                }

                if (specificAction != null && specificAction.IsValid())
                {
                    Game.Events.ResolveAction(specificAction);
                    OnDebugEventTriggered();
                    ret = true;
                }
                else
                {
                    debugAction = null;

                    lock (DebugActionQueue)
                    {
                        if (DebugActionQueue.Count > 0)
                            debugAction = DebugActionQueue.Dequeue();
                    }

                    // Both queues are empty at this point (the specific queue yielded nothing
                    // valid), which ends the loop.
                    if (debugAction == null)
                        break;

                    DoDebugAction(debugAction);
                    ret = true;
                }
            }

            return ret;
        }

        /// <summary>
        /// Mirrors Do, but for character actions. Anything queued here is resolved ahead of pending
        /// debug actions.
        /// </summary>
        internal void QueueSpecificAction(ICharacterAction specificAction)
        {
            lock (SpecificActionQueue)
            {
                SpecificActionQueue.Enqueue(specificAction);
                if (Game.IsInStoryMode && (Game.CurrentPlayerDecision.Decision is ChooseYourNextActionDecision))
                {
                    var choice = new DecisionChoice(Game, "StoryMode.PassAction", () => { }, null);
                    Game.CurrentPlayerDecision.Decision.AddChoice(choice);
                    Game.CurrentPlayerDecision.Decision.SetChoice(choice);
                    Game.CurrentUpdateOrDecisionSeen();
                }
            }
        }

        /// <summary>
        /// Null, invalid, or non-static-game cases do nothing; the action is not queued for later.
        /// </summary>
        internal void DoSpecificAction(ICharacterAction specificAction)
        {
            if (specificAction != null)
            {
                if (Game.IsStatic && specificAction.IsValid())
                {
                    Game.Events.ResolveAction(specificAction);
                    OnDebugEventTriggered();
                }
            }
        }

        private void DoDebugAction(DebugAction debugAction)
        {
            Game.Events.ResolveEvent(debugAction.Action);
            OnDebugEventTriggered();
        }

        /// <summary>
        /// Marks the game static before notifying listeners, so handlers observe the static state.
        /// </summary>
        private void OnDebugEventTriggered()
        {
            Game.MarkStatic();
            if (DebugEventTriggered != null)
                DebugEventTriggered();
        }

        private static readonly ILog Log = LogManager.GetLogger(typeof(DebugManager));
    }

    /// <summary>
    /// A named callback shown in debug menus. Visibility is compared against a ceiling when
    /// DebugManager filters entries.
    /// </summary>
    public class DebugAction
    {
        public virtual string Name { get; protected set; }
        internal virtual DebugVisibility Visibility { get; private set; }
        
        internal virtual Action Action { get; private set; }

        internal DebugAction(string name, DebugVisibility visibility, Action action)
        {
            Name = name;
            Visibility = visibility;
            Action = action;
            // A null name falls back to the runtime type name, so subclasses get a readable
            // default.
            if (Name == null)
                Name = GetType().Name;
        }

        internal DebugAction(string name, Action action) : this(name, DebugVisibility.Public, action)
        {
        }
    }

    /// <summary>
    /// Like DebugAction, but its callback produces text to display instead of running a command.
    /// </summary>
    public class DebugGetData
    {
        public virtual string Name { get; protected set; }
        internal virtual DebugVisibility Visibility { get; private set; }
        
        public virtual Func<LazyText> GetData { get; private set; }

        internal DebugGetData(string name, DebugVisibility visibility, Func<LazyText> getData)
        {
            Name = name;
            Visibility = visibility;
            GetData = getData;
            if (Name == null)
                Name = GetType().Name;
        }

        internal DebugGetData(string name, Func<LazyText> getData) : this(name, DebugVisibility.Public, getData)
        {
        }
    }

    /// <summary>
    /// Wraps System.Random and logs every value at debug level. The implicit conversion lets it be
    /// passed wherever a System.Random is expected.
    /// </summary>
    internal class DebugRandom
    {
        private static ILog Log = LogManager.GetLogger(typeof (DebugRandom));

        /// <summary>
        /// Hands back the wrapped generator itself, so draws made through it skip this class's
        /// logging.
        /// </summary>
        public static implicit operator System.Random(DebugRandom d)
        {
            return d.Random;
        }

        public System.Random Random { get; private set; }

        public DebugRandom()
        {
            Random = new System.Random();

            Log.Debug("Created with no seed");
        }

        /// <summary>
        /// After seeding, the first 100 values are drawn and their sum is logged. This advances the
        /// generator, so later draws differ from a fresh System.Random with the same seed.
        /// </summary>
        public DebugRandom(int seed)
        {
            Random = new System.Random(seed);

            Log.Debug("Created with seed " + seed);

            int sum = 0;
            for (int i = 0; i < 100; i++)
                sum += Random.Next();
            Log.Debug("First 100 vals sum to " + sum);
        }

        public int Next()
        {
            int i = Random.Next();
            Log.Debug("Generated random int " + i);
            return i;
        }

        public int Next(int maxValue)
        {
            int i = Random.Next(maxValue);
            Log.Debug("Generated random int " + i);
            return i;
        }

        public double NextDouble()
        {
            double d = Random.NextDouble();
            Log.Debug("Generated random double " + d);
            return d;
        }

        /// <summary>
        /// Narrows NextDouble's [0, 1) result to float; that value is logged as a double.
        /// </summary>
        public float NextFloat()
        {
            return (float) NextDouble();
        }
    }
}
