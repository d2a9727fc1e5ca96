/*
 * Records which characters carry blame for an act and how large a share each one holds. The static
 * helpers build lists of parties: one party, equal shares, or explicit shares. Character and
 * Portion are persisted. Helpers that receive a null or empty input return null rather than an
 * empty list.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Simulation.Morality;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine
{
    [SuppressMessage("ReSharper", "MemberCanBePrivate.Global")]
    [SuppressMessage("ReSharper", "AutoPropertyCanBeMadeGetOnly.Global")]
    class ResponsibleParty : IPersistable
    {
        [PersistableProperty]
        public Character Character { get; private set; }

        /// <summary>
        /// Portion is a fraction of blame. The helpers use 1 for sole responsibility and smaller
        /// shares when several parties are named.
        /// </summary>
        [PersistableProperty]
        public float Portion { get; internal set; }

        internal ResponsibleParty(
            Character character,
            float portion = 1f)
        {
            Character = character;
            Portion = portion;
        }

        private static List<ResponsibleParty> Sole(Character character) 
            => new List<ResponsibleParty> { new ResponsibleParty(character, 1) };
        public override string ToString()
            => "{" + Character?.ToString() + "} (" + Portion.ToString("n2") + ")";

        public static List<ResponsibleParty> Solely(
            Character responsibleCharacter, 
            float responsibilityPortion = 1f)
        {
            // A null character yields a null list, not a list holding a null party.
            if (responsibleCharacter == null) return null;
            return new List<ResponsibleParty>
            {
                new ResponsibleParty(
                    responsibleCharacter,
                    responsibilityPortion),
            };
        }

        public static List<ResponsibleParty> Equal(
            Character character,
            Character otherCharacter)
             => new List<ResponsibleParty>
             {
                new ResponsibleParty(character, 0.5f),
                new ResponsibleParty(otherCharacter, 0.5f),
             };

        /// <summary>
        /// Each of the three gets a fixed 0.33f rather than an exact third.
        /// </summary>
        public static List<ResponsibleParty> Equal(
            Character character, 
            Character otherCharacter,
            Character thirdCharacter)
            => new List<ResponsibleParty>
            {
                new ResponsibleParty(character, 0.33f),
                new ResponsibleParty(otherCharacter, 0.33f),
                new ResponsibleParty(thirdCharacter, 0.33f),
            };

        /// <summary>
        /// The total is split evenly by count. For example, a total of 1 over three characters
        /// gives each about 0.333, and a total of 2 over four gives 0.5 each.
        /// </summary>
        public static List<ResponsibleParty> Equal(
            IEnumerable<Character> responsibleCharacters, 
            float totalResponsibility = 1)
        {
            if (responsibleCharacters.IsNullOrEmpty()) return null;
            var list = new List<ResponsibleParty>();
            var equalPortion = totalResponsibility / responsibleCharacters.Count();
            foreach (var responsibleCharacter in responsibleCharacters)
            {
                list.Add(
                    new ResponsibleParty(
                        responsibleCharacter,
                        equalPortion));
            }
            return list;
        }

        /// <summary>
        /// Each house is represented by its current head, and the heads share a total of 1 evenly.
        /// </summary>
        public static List<ResponsibleParty> Equal(IEnumerable<House> responsibleHouses)
        {
            if (responsibleHouses.IsNullOrEmpty()) return null;
            var list = new List<ResponsibleParty>();
            var equalPortion = 1f / responsibleHouses.Count();
            foreach (var responsibleHouse in responsibleHouses)
            {
                list.Add(
                    new ResponsibleParty(
                        responsibleHouse.GetCurrentHead(),
                        equalPortion));
            }
            return list;
        }
        
        /// <summary>
        /// The two shares are stored exactly as given, with no normalising.
        /// </summary>
        public static List<ResponsibleParty> Divide(
            Character character,
            float res,
            Character otherCharacter,
            float otherRes) =>
            new List<ResponsibleParty>
            {
                new ResponsibleParty(character, res),
                new ResponsibleParty (otherCharacter, otherRes),
            };
    }
}
