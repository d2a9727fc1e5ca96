/*
 * Fires a character's coming of age exactly once. The component attaches to characters, and
 * OnAttach removes it at once from anyone already past adult age. PreTickEvent waits for the tick
 * when age equals adult age. On that tick it opens an event update, adds the emotion, and queues
 * either a coronation or a minor gathering depending on legality and headship. It then closes the
 * update, runs the registered story events and detaches itself.
 */
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Simulation.ChildrenSys.Creator;
using Telmetra.StarDynasties.Engine.Simulation.Gatherings;
using Telmetra.StarDynasties.Engine.Simulation.Politics;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Components;
using Telmetra.StarDynasties.Engine.Diagnostics;
using Telmetra.StarDynasties.Engine.Simulation.StoryEvents;
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Text.Parsing;

namespace Telmetra.StarDynasties.Engine.ChildrenSys
{
    [AttachOnEnable(typeof(Character), false)]
    [DetachOnDisable(true)]
    class ComingOfAgeTrigger 
         : CharacterComponent, IPreTickEventHandler, ISimulationTriggerHandler, IIdentifiesIfEnabled, IStoryEventFactory
    {
        private PersonalDom Personal;
        private EmotionDom EmotionDom;
        private PoliticsDom PoliticsDom;

        public StoryEventsList<StoryEventWhenCharacterComesOfAge, Character> EventsList;

        /// <summary>
        /// Runs a minor house gathering with the character as the only participant; the using block
        /// disposes the pooled one-element list after DoMinor returns.
        /// </summary>
        private static void TriggerGathering(Game game, Character character)
        {
            var gatheringManager = game.Domains.Get<GatheringsDom>();
            using (var charList = PooledList<Character>.Get(1)) {
                charList.Add(character);
                gatheringManager.DoMinor(character.House,
                                         new ParamedKeyedScript(game, "Children.ComeOfAgeOccasion", character),
                                         charList,
                                         "ComingOfAge");
            }
        }

        public override void OnAttach()
        { 
            Personal = Game.Domains.Get<PersonalDom>();
            EmotionDom = Game.Domains.Get<EmotionDom>();
            PoliticsDom = Game.Domains.Get<PoliticsDom>();
            EventsList = Game.Domains.Get<ChildrenDom>().StoryEventsOnComingOfAge;
            // The comparison is strictly greater, so a character exactly at adult age keeps the
            // component and PreTickEvent handles them.
            if (Personal.GetAgeInTicks(Character) > TimeDom.YearsToTicks(PersonalDom.AdultAge)){
                Detach();
            }
        }
        public void PreTickEvent()
        {
            // Equality, not >=: only the single tick whose age matches fires, and the component
            // detaches afterwards.
            if (Personal.GetAgeInTicks(Character) == TimeDom.YearsToTicks(PersonalDom.AdultAge)){
                var partialUpdate = Game.Events.OpenUpdate("ChildrenSys.ComingOfAgeUpdate", ContextWhileOpen.Normal,StoryAbstraction.TightDependent);
                partialUpdate.SetLocation(Character.Location);
                partialUpdate.AddRelatedCharacter(Character, MinimumImportance.High, "Character");
                EmotionDom.AddEventEmotion(partialUpdate, "Children.ComingOfAgeEmotion", Character, null);
                // A legal character may become acting head. If they are also the current leader,
                // the coronation is queued to run later rather than called inside the open update.
                if (Character.IsLegal()) {
                    Character.House.Get<HouseActingHeadManager>().CheckSetActingHead();
                    var house = Character.House;
                    //if the character is the current head, we need to initiate the line of regent -> ruler trigger!
                    if (Character.IsCurrent() && Character.IsLeader()) {
                        Game.Events.QueueEvent(() => { PoliticsDom.House.TriggerCoronationGathering(house); });
                    }
                } else {
                    // trigger the gathering
                    if (Personal.IsParentOf(Character.GetCurrentHead(), Character) && Character.House.IsLeading()) {
                        // Copied into locals so the queued lambda holds these values rather than
                        // reading the component's properties when it runs, after Detach.
                        var game = Game;
                        var character = Character;
                        Game.Events.QueueEvent(() => TriggerGathering(game, character));
                    }
                }
                Game.Events.CloseUpdate(partialUpdate);
                // Story events run after the update is closed, and Detach then keeps the trigger
                // from firing twice.
                EventsList.Do(Character);
                Detach();
            }
        }

        public IEnumerable<DebugAction> GetDebugActions() {
            return EventsList.GetPrimingActions(Character);
        }
    }
}
