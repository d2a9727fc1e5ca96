/*
 * Reports characters from other houses arriving at or leaving the player house's home system. A
 * galaxy component collects them from location-change events, and a per-character component turns
 * them into a turn update. VisitorReport keeps its location subscription on the current player
 * home system and moves ReportGenerator onto each new player character. It also clears its lists
 * when the home system changes. Before each turn, ReportGenerator filters out stale entries from
 * the shared lists. If anything remains, it opens one update at the home system with "Arrived"
 * and/or "Departed" descriptions, shows it to the player character, and clears both lists.
 */
using System;
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Simulation.Core.Events;
using Telmetra.StarDynasties.Engine.Simulation.TaskAssignment;


namespace Telmetra.StarDynasties.Engine.Simulation.TaskAssignment
{
    [AttachOnCreate(typeof(Galaxy), false)]
    internal class VisitorReport : GalaxyComponent, IEntityEventSubscriber<PlayerCharacterChangedEventArgs>,
        IEntityEventSubscriber<PlayerHomeSystemChangedEventArgs>,
        IEntityEventSubscriber<CharacterLocationChangedEventArgs>
    {
        /// <summary>
        /// Characters seen entering the player home system, kept until the next pre-turn report.
        /// The list may contain duplicates, because it is not checked on add.
        /// </summary>
        List<Character> ArrivedList = new List<Character>();
        /// <summary>
        /// Characters seen leaving the player home system. ReportGenerator reads and clears this
        /// list.
        /// </summary>
        List<Character> DepartedList = new List<Character>();

        /// <summary>
        /// Only characters with a house whose home system differs from the player house's are
        /// recorded. A single move can land the same character in both lists, for example when one
        /// event goes from one place to another through the home system.
        /// </summary>
        void IEntityEventSubscriber<CharacterLocationChangedEventArgs>.HandleEvent(Entity entity, CharacterLocationChangedEventArgs eventArgs)
        {
            if (eventArgs.Character.House != null && eventArgs.Character.House.HomeSystem != Game.PlayerHouse.HomeSystem) 
            {
                if (eventArgs.PrevLocation != null && Game.PlayerHouse != null && eventArgs.PrevLocation == Game.PlayerHouse.HomeSystem) 
                {
                    DepartedList.Add(eventArgs.Character);
                }
                if (eventArgs.NewLocation != null && Game.PlayerHouse != null && eventArgs.NewLocation == Game.PlayerHouse.HomeSystem) 
                {
                    ArrivedList.Add(eventArgs.Character);
                }
            }
        }

        void IEntityEventSubscriber<PlayerCharacterChangedEventArgs>.HandleEvent(Entity entity, PlayerCharacterChangedEventArgs eventArgs)
        {
            // Exactly one player character at a time carries ReportGenerator, so reports are not
            // produced twice.
            if (eventArgs.PrevPlayerCharacter != null)
                eventArgs.PrevPlayerCharacter.Remove<ReportGenerator>();

            if (eventArgs.NewPlayerCharacter != null)
                eventArgs.NewPlayerCharacter.Add<ReportGenerator>();
        }

        void IEntityEventSubscriber<PlayerHomeSystemChangedEventArgs>.HandleEvent(Entity entity, PlayerHomeSystemChangedEventArgs eventArgs)
        {
            // Entries gathered for the old home system are dropped, because the pre-turn filter
            // compares against the new one.
            ArrivedList.Clear();
            DepartedList.Clear();
            // Moves the location subscription to the new home system, so only moves at the current
            // home are recorded.
            if (eventArgs.PrevPlayerHomeSystem != null)
                eventArgs.PrevPlayerHomeSystem.Get<CharacterLocationChangedEvent>().UnsubscribeSafe(this);
            if (eventArgs.NewPlayerHomeSystem != null)
                eventArgs.NewPlayerHomeSystem.Get<CharacterLocationChangedEvent>().SubscribeSafe(this);
        }

        public override void OnStart()
        {
            base.OnStart();
            // Set up update listener for first time.
            Galaxy.Get<PlayerCharacterChangedEvent>().Subscribe(this);
            Galaxy.Get<PlayerHomeSystemChangedEvent>().Subscribe(this);

            // Catches up with state that exists before any change event fires.
            if (Game.PlayerHouse != null && Game.PlayerHouse.HomeSystem != null)
                Game.PlayerHouse.HomeSystem.Get<CharacterLocationChangedEvent>().SubscribeSafe(this);
            if (Game.PlayerCharacter != null)
                Game.PlayerCharacter.Add<ReportGenerator>();

        }

        internal class ReportGenerator : CharacterComponent, IPreTurnEventHandler, ISimulationTriggerHandler
        {
            /// <summary>
            /// Cached on attach from the galaxy, where VisitorReport is attached on creation.
            /// </summary>
            VisitorReport VisitorReport;

            public override void OnAttach()
            {
                base.OnAttach();
                VisitorReport = Game.Galaxy.Get<VisitorReport>();
            }

            void IPreTurnEventHandler.PreTurnEvent()
            {
                // The list is walked forward, and after RemoveAt the index is decremented so the
                // element that shifts into slot i is checked too. Arrivals are kept only if the
                // character is still at the home system, still has a house, and that house's home
                // is elsewhere.
                for (int i = 0; i < VisitorReport.ArrivedList.Count; i++){
                    if (VisitorReport.ArrivedList[i].Location != Character.House.HomeSystem || VisitorReport.ArrivedList[i].House == null || VisitorReport.ArrivedList[i].House.HomeSystem == Character.House.HomeSystem)
                    {
                        VisitorReport.ArrivedList.RemoveAt(i);
                        i--;
                    }
                }
                for (int i = 0; i < VisitorReport.DepartedList.Count; i++)
                {
                    // A character that arrived and then left within the same turn fails the
                    // arrival filter and stays here, so it is reported only as departed.
                    if (VisitorReport.DepartedList[i].Location == Character.House.HomeSystem || VisitorReport.DepartedList[i].House == null || VisitorReport.DepartedList[i].House.HomeSystem == Character.House.HomeSystem)
                    {
                        VisitorReport.DepartedList.RemoveAt(i);
                        i--;
                    }
                }
                if (VisitorReport.ArrivedList.Count > 0 || VisitorReport.DepartedList.Count > 0)
                {
                    // A single update covers both lists.
                    EventUpdate message = Game.Events.OpenUpdate("General.VisitorReportUpdate", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
                    message.SetLocation(Character.House.HomeSystem, "StarSystem");
                    if (VisitorReport.ArrivedList.Count > 0)
                    {
                        // Each non-empty list is wrapped in a PersistableList before it becomes a
                        // message parameter.
                        PersistableList<Character> ArrivedList = new PersistableList<Character>(VisitorReport.ArrivedList);
                        message.AddDescription("Arrived");
                        message.SetParameter("ArrivedList", ArrivedList);
                    }
                    if (VisitorReport.DepartedList.Count > 0)
                    {
                        PersistableList<Character> DepartedList = new PersistableList<Character>(VisitorReport.DepartedList);
                        message.AddDescription("Departed");
                        message.SetParameter("DepartedList", DepartedList);
                    }
                    // Shows the update to the player character, then closes it.
                    message.AddShownAdditionalToCharacter(Character, true);
                    Game.Events.CloseUpdate(message);
                    // Clearing after the update means each recorded visit is reported once, and
                    // the next turn starts empty.
                    VisitorReport.ArrivedList.Clear();
                    VisitorReport.DepartedList.Clear();
                }

            }
        }
    }

}
