/*
 * Lets one character put another to death. A chain of checks decides whether the act is allowed,
 * and Do records it as an event update. The single-argument overloads take the ruler of the
 * target's location as the actor and call the two-character versions, so checks and action share
 * the same rules. Do opens the update and resolves the moral acts. It then adds the actor's
 * emotion according to their traits and lists both characters. Finally it hands the target to
 * death inheritance and closes the update.
 */
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Inheritance;
using Telmetra.StarDynasties.Engine.Simulation.AdvisorTutorial;
using Telmetra.StarDynasties.Engine.Simulation.Inheritance.Components;
using Telmetra.StarDynasties.Engine.Simulation.Morality;
using Telmetra.StarDynasties.Engine.Simulation.Punishment.Morality;
using Telmetra.StarDynasties.Engine.Simulation.Traits;
using Telmetra.StarDynasties.Engine.Simulation.Traits.Core;
using Telmetra.StarDynasties.Engine.Text;
using System.Collections.Generic;
using System.Linq;
namespace Telmetra.StarDynasties.Engine.Simulation.Punishment.Scripts
{
    internal class ExecuteCharacter
    {
        private Game Game;
        private EmotionDom EmotionDom;
        private MoralityDom MoralityDom;
        /// <summary>
        /// Builds the moral acts of an execution. It also turns outcomes that were first triggered
        /// as a threat into actual ones.
        /// </summary>
        public ExecutedCrime ExecutedCrime;
        public ExecuteCharacter(Game game)
        {
            this.Game = game;
            EmotionDom = this.Game.Domains.Get<EmotionDom>();
            MoralityDom = this.Game.Domains.Get<MoralityDom>();
            ExecutedCrime = new ExecutedCrime(Game);
        }

        /// <summary>
        /// Returns false when the target is null or has no location, since then there is no ruler
        /// to act.
        /// </summary>
        internal bool CanBeExecutedByRuler(Character targetCharacter)
        {
            if (targetCharacter?.Location != null)
            {
                Character actor = targetCharacter.Location.GetCurrentRuler();
                return CanExecute(actor, targetCharacter);
            }
            return false;
        }
        internal bool CanExecute(Character actor, Character targetCharacter)
        {
            return CanExecute(actor, targetCharacter, null) == VisibleValidity.Valid;
        }
        /// <summary>
        /// Checks run in order, and each failure returns InvalidHide, so the action is hidden
        /// rather than shown as disabled and invalidReason receives no text.
        /// </summary>
        internal VisibleValidity CanExecute(Character actor, Character character, LazyText invalidReason)
        {
            if (actor == null || character == null || actor == character)
            {
                return VisibleValidity.InvalidHide;
            }
            if (!character.IsAlive())
            {
                return VisibleValidity.InvalidHide;
            }
            if (!actor.IsCurrent())
            {
                return VisibleValidity.InvalidHide;
            }
            if (actor.Location != character.Location)
            {
                return VisibleValidity.InvalidHide;
            }
            // A ruler may execute anyone in the same location. Any other current character may
            // only execute members of their own house; for example, a non-ruling actor cannot
            // execute a guest from another house.
            if (actor.House != character.House && !actor.IsRuler())
            {
                return VisibleValidity.InvalidHide;
            }
            return VisibleValidity.Valid;
        }

        public void Do(Character targetCharacter)
        {
            if (targetCharacter?.Location != null)
            {
                Character actor = targetCharacter.Location.GetCurrentRuler();
                Do(actor, targetCharacter);
            }
        }
        /// <summary>
        /// Nothing happens unless CanExecute passes.
        /// </summary>
        public void Do(Character actor, Character targetCharacter, IEnumerable<MoralActOutcome> threatOutcomes = null)
        {
            if (CanExecute(actor, targetCharacter))
            {
                if (actor.IsPlayerCharacter())
                {
                    Game.Domains.Get<TutorialDom>().EnsureShown<PunishmentTutorial>();
                }
                EventUpdate update = Game.Events.OpenUpdate("Punishment.ExecutedUpdate", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
                update.SetLocation(actor.Location);

                //build the morality act and call trigger. Testing done in destination.
                IEnumerable<MoralActOutcome> outcomes;
                if (threatOutcomes == null)
                {
                    outcomes = MoralityDom.TriggerMoralActs(update, ExecutedCrime.GetMoralActs(actor, targetCharacter, false));
                }
                else
                {
                    outcomes = threatOutcomes;
                    // Outcomes carried over from a threat are converted by ExecutedCrime instead
                    // of triggering the execution's moral acts a second time.
                    ExecutedCrime.ThreatToActual(outcomes);
                }

                // Only one trait reaction is added. A Cruel actor gets the enjoyment emotion and
                // the Kind check is skipped, even if both traits are present.
                CharacterTraits actorrTraits = actor.Get<CharacterTraits>();
                if (actorrTraits.Is<Cruel>())
                    EmotionDom.AddEventEmotion(
                        update,
                        "Punishment.EnjoyedExecutionEmotion",
                        actor
                    );
                else if (actorrTraits.Is<Kind>())
                    EmotionDom.AddEventEmotion(
                        update,
                        "Punishment.DislikedExecutionEmotion",
                        actor
                    ); 

                // The actor's minimum importance is Medium when any moral outcome has a nonzero
                // strength, and High when all are zero or there are none.
                update.AddRelatedCharacter(actor,
                    (outcomes.Any(o => o.Strength != 0) ? MinimumImportance.Medium : MinimumImportance.High),
                    "Executioner");
                update.AddRelatedCharacter(targetCharacter, MinimumImportance.Medium, "TargetCharacter");

                // The edge is set right before CharacterDied, so it applies to the next child
                // event recorded while this update is still open. The update closes only after the
                // death has been processed.
                Game.Events.SetNextChildEdge(StoryAbstraction.Replace);
                Game.Domains.Get<InheritanceDom>().DeathInheritance.CharacterDied(targetCharacter, actor);
                Game.Events.CloseUpdate(update);
            }
        }
    }
}
