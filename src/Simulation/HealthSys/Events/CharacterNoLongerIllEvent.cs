/*
 * Event for a character recovering from illness, attached to characters on enable. Its arguments
 * carry no data.
 */
using Telmetra.StarDynasties.Engine.DomainComponentModel;

namespace Telmetra.StarDynasties.Engine.Simulation.HealthSys.Events
{  
    [AttachOnEnable(typeof(Character))]
    internal class CharacterNoLongerIllEvent : EntityEvent<CharacterNoLongerIllEventArgs>
    {     
    }

    internal class CharacterNoLongerIllEventArgs
    {
        public CharacterNoLongerIllEventArgs()
        {
        }
    }
}
