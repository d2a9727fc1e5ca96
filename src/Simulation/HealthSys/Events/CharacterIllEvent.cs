/*
 * Event for a character falling ill, attached to characters on enable. Its arguments hold the list
 * of characters who fell ill in the same group, as the reference passed in.
 */
using Telmetra.StarDynasties.Engine.DomainComponentModel;

namespace Telmetra.StarDynasties.Engine.Simulation.HealthSys.Events
{  
    [AttachOnEnable(typeof(Character))]
    internal class CharacterIllEvent : EntityEvent<CharacterIllEventArgs>
    {     
    }

    internal class CharacterIllEventArgs
    {
        public readonly System.Collections.Generic.IList<Character> GroupIllnessCharacterList;

        public CharacterIllEventArgs(System.Collections.Generic.IList<Character> groupIllnessCharacterList)
        {
            GroupIllnessCharacterList = groupIllnessCharacterList;
        }
    }
}
