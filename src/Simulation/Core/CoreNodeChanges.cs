/*
 * Creates the core entities (characters, houses, star systems, factions and leagues) and registers
 * each with the Game through EntityCreated. Characters and star systems are also enabled here;
 * houses, factions and leagues are only registered. The public character factories first check
 * that each given parent is at least PersonalDom.AdultAge years older, then create the character
 * and attach it to its initial house through CoreDom.EdgeChanges. The age-range overload draws a
 * random birth date and, if none is given, a random sex, then hands off to the birth-date
 * overload, so both sets of checks run.
 */
using System;
using System.Linq;
using log4net;
using Telmetra.StarDynasties.Engine.Data.Entities;

namespace Telmetra.StarDynasties.Engine.Simulation.Core
{
    internal class CoreNodeChanges
    {
        private Game Game;

        private CoreDom CoreDom;
        private PersonalDom PersonalDom;

        /// <summary>
        /// Both domains are fetched once here, so they must already be registered in Game.Domains
        /// when this object is built.
        /// </summary>
        public CoreNodeChanges(Game game)
        {
            this.Game = game;

            this.CoreDom = this.Game.Domains.Get<CoreDom>();
            this.PersonalDom = this.Game.Domains.Get<PersonalDom>();
        }

        /// <summary>
        /// Rejects the character if either parent is fewer than AdultAge whole years older, counted
        /// with FloorDifferenceInYears; with an AdultAge of 16, a father born 15.9 years earlier
        /// would fail.
        /// </summary>
        public Character CreateCharacter(
            WorldTime birthDate,
            BiologicalSex sex,
            Character father,
            Character mother,
            House initialHouse)
        {
            // Better safe than sorry
            if (father != null && TimeDom.FloorDifferenceInYears(father.BirthDate, birthDate) < PersonalDom.AdultAge)
            {
                throw new InvalidOperationException("Cannot create a character that is not at least " + PersonalDom.AdultAge + " younger than both parents");
            }
            if (mother != null && TimeDom.FloorDifferenceInYears(mother.BirthDate, birthDate) < PersonalDom.AdultAge)
            {
                throw new InvalidOperationException("Cannot create a character that is not at least " + PersonalDom.AdultAge + " younger than both parents");
            }


            Character character = CreateCharacter(birthDate, sex, father, mother);
            // House membership is set before the hosting house, and both use the same initial
            // house.
            this.CoreDom.EdgeChanges.ChangeHouseOfCharacter(character, initialHouse, character);
            this.CoreDom.EdgeChanges.ChangeHostingHouse(character, initialHouse);
            
            return character;
        }
        /// <summary>
        /// Checks that 0 ≤ minAgeInYears ≤ maxAgeInYears, then lowers the maximum to each parent's
        /// age minus AdultAge and throws if that falls below the minimum. Example: min 20, max 30,
        /// a 45-year-old father and an AdultAge of 16 give a cap of 29, so max becomes 29.
        /// </summary>
        public Character CreateCharacter(
            int minAgeInYears,
            int maxAgeInYears,
            BiologicalSex? sex,
            Character father,
            Character mother,
            House initialHouse)
        {
            // Better safe than sorry
            if (minAgeInYears < 0 || minAgeInYears > maxAgeInYears)
            {
                throw new ArgumentException("minAgeInYears");
            }
            if (father != null)
            {
                int fatherMaxAge = PersonalDom.GetAgeInYears(father) - PersonalDom.AdultAge;
                if (fatherMaxAge < minAgeInYears)
                {
                    throw new InvalidOperationException("Cannot create a character that is less than " + PersonalDom.AdultAge + " years younger than either of their parents");
                }
                maxAgeInYears = Math.Min(maxAgeInYears, fatherMaxAge);
            }
            if (mother != null)
            {
                int motherMaxAge = PersonalDom.GetAgeInYears(mother) - PersonalDom.AdultAge;
                if (motherMaxAge < minAgeInYears)
                {
                    throw new InvalidOperationException("Cannot create a character that is less than " + PersonalDom.AdultAge + " years younger than either of their parents");
                }
                maxAgeInYears = Math.Min(maxAgeInYears, motherMaxAge);
            }

            int minAge = TimeDom.YearsToTicks(minAgeInYears);
            int maxAge = TimeDom.YearsToTicks(maxAgeInYears);
            // The birth tick is the current tick minus minAge minus a random offset from
            // Game.Random.Next(maxAge − minAge), keeping the current subtick.
            WorldTime birthDate = new WorldTime(
                Game.Galaxy.CurrentTime.Tick - minAge - Game.Random.Next(maxAge - minAge),
                Game.Galaxy.CurrentTime.SubTick);
            BiologicalSex characterSex;
            if (!sex.HasValue)
            {
                // Casts a random integer from Game.Random.Next(2) to BiologicalSex when no sex was
                // requested.
                characterSex = (BiologicalSex)Game.Random.Next(2);
            } else {
                characterSex = sex.Value;
            }

            return CreateCharacter(birthDate, characterSex, father, mother, initialHouse);
        }
        public House CreateHouse()
        {
            House house = new House(Game);
            Game.EntityCreated(house);
            return house;
        }
        public StarSystem CreateStarSystem(string name, float x, float y)
        {
            StarSystem starSystem = new StarSystem(Game, name, x, y);
            Game.EntityCreated(starSystem);
            starSystem.Enable();
            return starSystem;
        }
        public Faction CreateFaction()
        {
            Faction faction = new Faction(Game);
            Game.EntityCreated(faction);
            return faction;
        }
        public League CreateLeague()
        {
            League league = new League(Game);
            Game.EntityCreated(league);
            return league;
        }

        /// <summary>
        /// Builds, registers and enables the character with no age checks and no house; only the
        /// public overloads add those.
        /// </summary>
        private Character CreateCharacter(WorldTime birthDate, BiologicalSex sex, Character father, Character mother)
        {
            Character character = new Character(Game, birthDate, sex, father, mother);
            this.Game.EntityCreated(character);
            character.Enable();
            return character;
        }
    }
}
