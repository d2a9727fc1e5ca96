/*
 * Declares a house-change event attached to characters and houses on enable. Beside the character
 * and its previous and new house, its args carry a BlamedCharacter.
 */
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.DomainComponentModel;

namespace Telmetra.StarDynasties.Engine.Simulation.Core.Events
{
    [AttachOnEnable(typeof(Character))]
    [AttachOnEnable(typeof(House))]
    class CharacterHouseChangedPreEvent : EntityEvent<CharacterHouseChangedPreEventArgs>
    {
    }

    class CharacterHouseChangedPreEventArgs
    {
        public readonly Character Character;
        public readonly House PrevHouse;
        public readonly House NewHouse;
        /// <summary>
        /// The caller supplies this value, and the constructor does no check against the other
        /// fields.
        /// </summary>
        public readonly Character BlamedCharacter;

        public CharacterHouseChangedPreEventArgs(Character character, House prevHouse, House newHouse, Character blamedCharacter)
        {
            Character = character;
            PrevHouse = prevHouse;
            NewHouse = newHouse;
            BlamedCharacter = blamedCharacter;
        }
    }
}
