/*
 * Gives each character a random chance of dying, based on age, each time the pre-turn event fires.
 * The chance only applies once the character-death tutorial lock is open. A failed roll hands the
 * character to the inheritance domain's death handling. Each age band's configured probability is
 * converted once into a per-tick chance.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Diagnostics;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Inheritance;
using Telmetra.StarDynasties.Engine.RevisedTutorial;
using Telmetra.StarDynasties.Engine.Simulation;
using Telmetra.StarDynasties.Engine.Simulation.StoryEvents;

namespace Telmetra.StarDynasties.Engine
{
    [AttachOnEnable(typeof(Character))]
    [DetachOnDisable(true)]
    class CharacterDeathTrigger : CharacterComponent, IPreTurnEventHandler, ISimulationTriggerHandler, IIdentifiesIfEnabled, IStoryEventFactory
    {
        /// <summary>
        /// A band probability P over n ticks becomes the per-tick chance 1 - (1 - P)^(1/n), so that
        /// surviving all n ticks still has chance 1 - P. For example, P = 0.19 over 2 ticks gives 1
        /// - sqrt(0.81) = 0.1 per tick.
        /// </summary>
        private static readonly double DeathProbabilityPerTick_0to20 = 1.0 - System.Math.Pow(1.0 - Parameters.GetDouble("Character.DeathProbability.0to20"), 1.0 / TimeDom.YearsToTicks(20));
        private static readonly double DeathProbabilityPerTick_20to40 = 1.0 - System.Math.Pow(1.0 - Parameters.GetDouble("Character.DeathProbability.20to40"), 1.0 / TimeDom.YearsToTicks(20));
        private static readonly double DeathProbabilityPerTick_40to50 = 1.0 - System.Math.Pow(1.0 - Parameters.GetDouble("Character.DeathProbability.40to50"), 1.0 / TimeDom.YearsToTicks(10));
        private static readonly double DeathProbabilityPerTick_50to55 = 1.0 - System.Math.Pow(1.0 - Parameters.GetDouble("Character.DeathProbability.50to55"), 1.0 / TimeDom.YearsToTicks(5));
        private static readonly double DeathProbabilityPerTick_55to60 = 1.0 - System.Math.Pow(1.0 - Parameters.GetDouble("Character.DeathProbability.55to60"), 1.0 / TimeDom.YearsToTicks(5));
        private static readonly double DeathProbabilityPerTick_60to65 = 1.0 - System.Math.Pow(1.0 - Parameters.GetDouble("Character.DeathProbability.60to65"), 1.0 / TimeDom.YearsToTicks(5));
        /// <summary>
        /// Unlike the bounded bands, this rate is spread over a single year and applies every year
        /// past 65 with no upper age.
        /// </summary>
        private static readonly double DeathProbabilityPerTick_PerYearOver65 = 1.0 - System.Math.Pow(1.0 - Parameters.GetDouble("Character.DeathProbability.PerYearOver65"), 1.0 / TimeDom.YearsToTicks(1));

        public void PreTurnEvent()
        {
            // While the lock is closed no random number is drawn, so the game's random sequence is
            // unchanged until death is unlocked.
            if (Game.TutorialStateManager.IsUnlocked(TutorialLock.CharacterDeath))
            {
                bool willDie = false;
                // Bands are tested in rising order with "<", so an age of exactly 20 falls into
                // the 20-to-40 band.
                var age = Game.Domains.Get<PersonalDom>().GetAgeInYears(Character);
                if (age < 20)
                {
                    willDie = Game.Random.NextDouble() < DeathProbabilityPerTick_0to20;
                }
                else if (age < 40)
                {
                    willDie = Game.Random.NextDouble() < DeathProbabilityPerTick_20to40;
                }
                else if (age < 50)
                {
                    willDie = Game.Random.NextDouble() < DeathProbabilityPerTick_40to50;
                }
                else if (age < 55)
                {
                    willDie = Game.Random.NextDouble() < DeathProbabilityPerTick_50to55;
                }
                else if (age < 60)
                {
                    willDie = Game.Random.NextDouble() < DeathProbabilityPerTick_55to60;
                }
                else if (age < 65)
                {
                    willDie = Game.Random.NextDouble() < DeathProbabilityPerTick_60to65;
                }
                else 
                {
                    willDie = Game.Random.NextDouble() < DeathProbabilityPerTick_PerYearOver65;
                }
                // Death is not applied here; it is delegated to the inheritance domain.
                if (willDie) Game.Domains.Get<InheritanceDom>().DeathInheritance.CharacterDied(Character);
            }
        }

        /// <summary>
        /// The debug actions come from the inheritance domain's death story events for this
        /// character.
        /// </summary>
        IEnumerable<DebugAction> IStoryEventFactory.GetDebugActions()
            => Game.Domains.Get<InheritanceDom>().StoryEventsOnDeath.GetPrimingActions(Character);
    }
}
