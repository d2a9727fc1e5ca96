/*
 * Declares the event for a character moving between houses. It is attached to both characters and
 * houses when they are enabled, and its args carry the character with its previous and new house.
 */
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.DomainComponentModel;

namespace Telmetra.StarDynasties.Engine.Simulation.Core.Events
{
    [AttachOnEnable(typeof(Character))]
    [AttachOnEnable(typeof(House))]
    class CharacterHouseChangedEvent : EntityEvent<CharacterHouseChangedEventArgs>
    {
    }

    class CharacterHouseChangedEventArgs
    {
        public readonly Character Character;
        public readonly House PrevHouse;
        public readonly House NewHouse;

        public CharacterHouseChangedEventArgs(Character character, House prevHouse, House newHouse)
        {
            Character = character;
            PrevHouse = prevHouse;
            NewHouse = newHouse;
        }
    }
}
