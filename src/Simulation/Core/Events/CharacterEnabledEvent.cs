/*
 * Declares a galaxy-level event whose payload is the Character that was enabled.
 */
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.DomainComponentModel;

namespace Telmetra.StarDynasties.Engine.Simulation.Core.Events
{
    [AttachOnCreate(typeof(Galaxy), false)]
    class CharacterEnabledEvent : EntityEvent<Character>
    {
    }
}
