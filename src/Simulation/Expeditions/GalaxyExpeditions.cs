/*
 * Tracks the galaxy-wide pool of expedition points and fires expedition story events from it. Each
 * pre-turn, the component on the current player character asks for points to be accrued; once the
 * pool passes Threshold, Threshold is subtracted and one event is picked by weight. The per-turn
 * gain is BasePoints plus the rounded Technology role score plus the rounded amount of every
 * ExpeditionPointsFlagEffect on the player's systems. OnStart and the player-character-changed
 * handler keep that component on whichever character is the player.
 */
using System;
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Diagnostics;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Core.Events;
using Telmetra.StarDynasties.Engine.Simulation.Flags;
using Telmetra.StarDynasties.Engine.Simulation.Roles;
using Telmetra.StarDynasties.Engine.Simulation.StoryEvents;
using Telmetra.StarDynasties.Engine.Simulation.StoryEvents.Components;
using Telmetra.StarDynasties.Engine.Steam;

namespace Telmetra.StarDynasties.Engine.Simulation.Expeditions
{
    [AttachOnCreate(typeof(Galaxy))]
    internal class GalaxyExpeditions : GalaxyComponent, IPersistable,
        IEntityEventSubscriber<PlayerCharacterChangedEventArgs>
    {
        /// <summary>
        /// Pool size needed to trigger an event. At 100 points per turn, an event comes about every
        /// 13 turns.
        /// </summary>
        public const int Threshold = 1300;
        public const int BasePoints = 75;

        /// <summary>
        /// Lives on the player character and runs after CharacterStoryEventsComponent. It caches
        /// the domain and the galaxy component in OnAttach for its later calls.
        /// </summary>
        [After(typeof(CharacterStoryEventsComponent))]
        private class PlayerExpeditions : CharacterComponent, IStoryEventFactory, IPreTurnEventHandler, ISimulationTriggerHandler, IDebugActionFactory
        {
            private ExpeditionsDom ExpeditionsDom;
            private GalaxyExpeditions GalaxyExpeditions;
            
            public override void OnAttach()
            {
                ExpeditionsDom = Game.Domains.Get<ExpeditionsDom>();
                GalaxyExpeditions = Game.Galaxy.Get<GalaxyExpeditions>();
            }
            
            IEnumerable<DebugAction> IStoryEventFactory.GetDebugActions()
            {
                return ExpeditionsDom.ExpeditionsEvents.GetDebugActions(Game.PlayerCharacter);
            }

            IEnumerable<DebugAction> IDebugActionFactory.GetDebugActions()
            {
                yield return new DebugAction("Expeditions: Trigger Event",TriggerEvent);
            }

            void IPreTurnEventHandler.PreTurnEvent()
            {
                if (GalaxyExpeditions.AccrueExpeditionsPoints())
                {
                    TriggerEvent();
                }
            }

            /// <summary>
            /// Builds one weight per event in list order, so the index returned by WeightedOutcome
            /// maps straight back into EventList. If every weight is 0, no event fires and the
            /// achievement is not unlocked.
            /// </summary>
            public void TriggerEvent()
            {
                using (var weights = PooledList<float>.Get(ExpeditionsDom.ExpeditionsEvents.EventList.Count))
                {
                    bool anyWeights = false;
                    for (int i = 0; i < ExpeditionsDom.ExpeditionsEvents.EventList.Count; i++)
                    {
                        // Before tick 16, only events marked appropriate as first can be chosen.
                        // All others get weight 0 without their story context being evaluated.
                        float weight = Game.Galaxy.CurrentTime.Tick >= 16 || ExpeditionsDom.ExpeditionsEvents.EventList[i].IsAppropriateAsFirst ? ExpeditionsDom.ExpeditionsEvents.EventList[i].GetSelectionWeight() : 0f;
                        weights.Add(weight);
                        if (weight != 0f)
                        {
                            anyWeights = true;
                        }
                    }

                    if (anyWeights)
                    {
                        Game.UnlockAchievement(SteamAchievementKey.TriggerExpeditionEvent);
                        ExpeditionsDom.ExpeditionsEvents.EventList[Game.Probability.WeightedOutcome(weights)].Do(Game.PlayerCharacter);
                        GalaxyExpeditions.HasServedAtLeastOneExpeditionEvent = true;
                    }
                }
            }
        }

        [PersistableField]
        [ModifyInNextMajorRelease]
        private bool HasServedAtLeastOneExpeditionEvent;
        private int LastAccrual;
        private Core.CoreDom CoreDom;

        /// <summary>
        /// Rounds the score before adding it, so a score of 24.6 gives 75 + 25 = 100 points.
        /// </summary>
        public static int GetPointsPerTurn(float techScore)
        {
            return BasePoints + (int) Math.Round(techScore);
        }

        /// <summary>
        /// Uses float division, so 100 points per turn gives 13 turns and 120 gives about 10.8.
        /// </summary>
        public static float GetTurnsPerEvent(float techScore)
        {
            return (float)Threshold / GetPointsPerTurn(techScore);
        }

        [PersistableProperty]
        public int ExpeditionPoints { get; private set; }

        /// <summary>
        /// New galaxies start the pool at 650. At 100 points per turn, the first event fires on the
        /// seventh accrual: 650 + 700 = 1350, leaving 50.
        /// </summary>
        public override void OnCreate()
        {
            ExpeditionPoints = 650;
        }

        /// <summary>
        /// Resolves CoreDom, which the point calculations read, and subscribes to player changes.
        /// The current player character, if any, gets the per-character component here.
        /// </summary>
        public override void OnStart()
        {
            base.OnStart();
            CoreDom = Game.Domains.Get<Core.CoreDom>();
            Galaxy.Get<PlayerCharacterChangedEvent>().Subscribe(this);
            if (Game.PlayerCharacter != null)
            {
                Game.PlayerCharacter.Add<PlayerExpeditions>();
            }
        }

        /// <summary>
        /// Moves the per-character component from the previous player character to the new one.
        /// Either of them may be null.
        /// </summary>
        void IEntityEventSubscriber<PlayerCharacterChangedEventArgs>.HandleEvent(Entity entity, PlayerCharacterChangedEventArgs eventArgs)
        {
            if (eventArgs.PrevPlayerCharacter != null)
            {
                eventArgs.PrevPlayerCharacter.Remove<PlayerExpeditions>();
            }
            if (eventArgs.NewPlayerCharacter != null)
            {
                eventArgs.NewPlayerCharacter.Add<PlayerExpeditions>();
            }
        }

        /// <summary>
        /// Refreshes LastAccrual first so the turns-left figure uses the current gain; for example,
        /// 650 points at 100 per turn gives ceil(650 / 100) = 7 turns. Every nonzero flag effect on
        /// the player's systems is listed with its reason and amount. A locked note is appended
        /// while the tutorial still locks pre-turn events.
        /// </summary>
        public Text.LazyText GetTooltip()
        {
            UpdateLastAccrual();
            var lt = Game.GetText("Expeditions.UIIndicator.Tooltip.Header", 
                "Amount", ExpeditionPoints,
                "MaxAmount", Threshold,
                "TurnsLeft", (int)Math.Ceiling((float)(Threshold-ExpeditionPoints)/LastAccrual),
                "PerTurn",LastAccrual,
                "Base",BasePoints,
                "Score",GetScore());
            using (var systems = CoreDom.Traversal.GetSystems(Game.PlayerHouse.GetDomain()))
            {
                for (int i = 0; i < systems.Count; i++)
                {
                    using (var efs = systems[i].Get<EntityFlags>().GetAllFlagEffects<ExpeditionPointsFlagEffect>())
                    {
                        for (int j = 0; j < efs.Count; j++)
                        {
                            if (efs[j].Config.Amount != 0f)
                            {
                                lt.Append(Environment.NewLine, "<indent=4em>", efs[j].GetReason(), " <av>", efs[j].Config.Amount, "</av></indent>");
                            }
                        }
                    }
                }
            }

            if (!Game.TutorialStateManager.IsUnlocked(RevisedTutorial.TutorialLock.PreTurnEvents))
            {
                lt.Append(Environment.NewLine+Environment.NewLine+"<nv>", Parameters.GetString("Expeditions.UIIndicator.Tooltip.Locked"), "</nv>");
            }

            return lt;
        }

        /// <summary>
        /// Resets the pool to its starting 650, but only when a player character exists.
        /// </summary>
        public void TriggerTutorialEvent()
        {
            if (Game.PlayerCharacter != null)
            {
                ExpeditionPoints = 650;
            }
        }

        /// <summary>
        /// Adds nothing until the tutorial unlocks pre-turn events. The comparison is strict:
        /// landing exactly on 1300 does not fire, while 1350 fires and keeps 50 for the next cycle.
        /// </summary>
        private bool AccrueExpeditionsPoints()
        {
            if (Game.TutorialStateManager.IsUnlocked(RevisedTutorial.TutorialLock.PreTurnEvents))
            {
                UpdateLastAccrual();
                ExpeditionPoints += LastAccrual;
                if (ExpeditionPoints > Threshold)
                {
                    ExpeditionPoints -= Threshold;
                    return true;
                }
            }

            return false;
        }

        private void UpdateLastAccrual()
        {
            LastAccrual = CalculatePointsPerTurn();
        }

        /// <summary>
        /// Returns the player house's Technology role score rounded to an int. It returns 0 when
        /// there is no player house or the house lacks HouseAreaScores.
        /// </summary>
        private int GetScore()
        {
            if (Game.PlayerHouse != null)
            {
                var has = Game.PlayerHouse.Get<HouseAreaScores>();
                if (has != null)
                {
                    return (int) Math.Round(has.GetRoleScore(HouseRole.Technology));
                }
            }

            return 0;
        }

        /// <summary>
        /// Each effect amount is rounded on its own before it is added, so two effects of 2.4 add
        /// 4, not 5.
        /// </summary>
        private int CalculatePointsPerTurn()
        {
            int result = GetPointsPerTurn(GetScore());
            using (var systems = CoreDom.Traversal.GetSystems(Game.PlayerHouse.GetDomain()))
            {
                for (int i = 0; i < systems.Count; i++)
                {
                    using (var effects = systems[i].Get<EntityFlags>().GetAllFlagEffects<ExpeditionPointsFlagEffect>())
                    {
                        for (int j = 0; j < effects.Count; j++)
                        {
                            result += (int)Math.Round(effects[j].Config.Amount);
                        }
                    }
                }
            }
            
            return result;
        }
    }
}
