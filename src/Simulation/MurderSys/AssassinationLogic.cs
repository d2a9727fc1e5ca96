/*
 * Carries out the consequences of assassination attempts. GotCaught records a failed, discovered
 * attempt in one event update, with emotions and an attempted-murder moral act, and can arrest the
 * assassin abroad. On success, SucceededPreEvents first lets weighted story events run and only
 * then calls Succeeded. Succeeded kills the victim through inheritance and creates an
 * assassination secret. The story event list is created here and registered with StoryEventsDom at
 * construction.
 */
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.MurderSys;
using Telmetra.StarDynasties.Engine.SecuritySys;
using Telmetra.StarDynasties.Engine.Simulation;
using Telmetra.StarDynasties.Engine.Simulation.ArrestDom.Components;
using Telmetra.StarDynasties.Engine.Simulation.Inheritance.Components;
using Telmetra.StarDynasties.Engine.Simulation.SecuritySys;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.StoryEvents;
using Telmetra.StarDynasties.Engine.Simulation.TaskAssignment;

namespace Telmetra.StarDynasties.Engine.Simulation.MurderSys
{
    internal class AssassinationLogic
    {
        /// <summary>
        /// Weighted story events keyed on the victim and the assignment; CharacterAssassination
        /// also reads this list for debug priming.
        /// </summary>
        public WeightedStoryEventsList<StoryEventAsCharacterIsAssassinated, Character, AssassinateAssignment> StoryEventsAsCharacterIsAssassinated { get; private set; }

        private readonly Game Game;
        private readonly EmotionDom EmotionDom;
        private readonly MurderDom MurderDom;
        private readonly Engine.Inheritance.InheritanceDom InheritanceDom;
        private readonly SecurityDom SecurityDom;
        private readonly CoreDom CoreDom;

        public AssassinationLogic(Game game)
        {
            Game = game;
            EmotionDom = Game.Domains.Get<EmotionDom>();
            MurderDom = Game.Domains.Get<MurderDom>();
            InheritanceDom = Game.Domains.Get<Engine.Inheritance.InheritanceDom>();
            SecurityDom = Game.Domains.Get<SecurityDom>();
            CoreDom = Game.Domains.Get<CoreDom>();

            Game.Domains.Get<StoryEvents.StoryEventsDom>().Add(StoryEventsAsCharacterIsAssassinated = new WeightedStoryEventsList<StoryEventAsCharacterIsAssassinated, Character, AssassinateAssignment>(game));
        }

        public void GotCaught(Character assassin, Character victim)
        {
            Character assassinHead = assassin.GetCurrentHead();
            Character victimHead = victim.GetCurrentHead();
            // Emotions and the attempted-murder acts are attached to this update, which stays open
            // until after the arrest logic.
            EventUpdate update = Game.Events.OpenUpdate("Murder.CaughtAssassinationAttempt", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
            update.AddRelatedCharacter(assassin, MinimumImportance.High, "Assignee");
            update.AddRelatedCharacter(victim, MinimumImportance.High, "TargetCharacter");
            update.AddRelatedCharacter(assassinHead, MinimumImportance.High);
            update.AddRelatedCharacter(victimHead, MinimumImportance.High);
            update.ImportanceAlgorithm = UpdateImportanceAlgo.MinimumTwo;
            EmotionDom.AddEventEmotion(update, "MurderSys.MurderAttemptFailedEmotion", assassin, null);
            EmotionDom.AddEventEmotion(update, "MurderSys.MurderAttemptDiscoveredEmotion", assassin, null);
            // The victim's emotion blames the assassin and the assassin's head equally, while the
            // moral act names the head, not the assassin, as actor.
            EmotionDom.AddEventEmotion(update, "MurderSys.AttemptedMurderEmotion", victim, ResponsibleParty.Equal(assassin, assassinHead));
            MurderDom.AttemptedMurderCrime.TriggerMoralActs(update, assassinHead, victim);

            // Arrest is possible only away from the assassin's home system, and only when the
            // traversal check holds for the victim's head and the local ruler.
            if (assassin.Location != assassin.GetHomeSystem())
            {
                Character rulerAtLocation = assassin.Location.GetCurrentRuler();
                if (CoreDom.Traversal.IsDirectOrIndirectMaster(victimHead, rulerAtLocation))
                {
                    CharacterArrest arrest = assassin.Get<CharacterArrest>();
                    arrest.Arrest(true);
                    // When the victim's head is not the local ruler, the arrested assassin is
                    // handed over to the victim head's house.
                    if (victimHead != rulerAtLocation)
                    {
                        arrest.Transfer(victimHead.House);
                    }
                }
            }

            Game.Events.CloseUpdate(update);
        }

        public void SucceededPreEvents(AssassinateAssignment assassinateAssignment)
        {
            StoryEventsAsCharacterIsAssassinated.Do(assassinateAssignment.TargetCharacter, assassinateAssignment);
            // Story events may stop the assignment, as their help text allows. If it is back in
            // the pool or no longer Active, no death or secret happens here.
            if (!assassinateAssignment.IsInPool && assassinateAssignment.State == Assignment.AssignmentState.Active)
            {
                Succeeded(assassinateAssignment.Assignee, assassinateAssignment.TargetCharacter);
            }
        }

        public void Succeeded(Character assassin, Character victim)
        {
            Character assassinHead = assassin.GetCurrentHead();
            Character victimHead = victim.GetCurrentHead();

            EventUpdate murderUpdate = Game.Events.OpenUpdate("Murder.AssassinatedUpdate", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
            murderUpdate.AddRelatedCharacter(victim, MinimumImportance.Medium, "TargetCharacter");
            murderUpdate.AddShownAdditionalToCharacter(assassinHead); 
            murderUpdate.AddShownAdditionalToCharacter(victimHead);

            // Set right before CharacterDied so the next child event is linked to this update with
            // a Replace edge.
            Game.Events.SetNextChildEdge(StoryAbstraction.Replace);
            InheritanceDom.DeathInheritance.CharacterDied(victim, null);
            // Created after the death; its constructor marks it inactive from the start.
            SecurityDom.TriggerSecret(new AssassinationSecret(Game, assassin, assassinHead, victim));


            Game.Events.CloseUpdate(murderUpdate);
        }
    }
}
