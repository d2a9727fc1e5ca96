/*
 * Declares the character location change event, attached to both characters and star systems when
 * they are enabled.
 */
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.DomainComponentModel;

namespace Telmetra.StarDynasties.Engine.Simulation.Core.Events
{
    [AttachOnEnable(typeof(Character))]
    [AttachOnEnable(typeof(StarSystem))]
    class CharacterLocationChangedEvent : EntityEvent<CharacterLocationChangedEventArgs>
    {
    }
}
