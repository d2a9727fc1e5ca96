/*
 * Raised on both the released character and the house that held it, carrying ReleasedEventArgs.
 */
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Simulation.ArrestDom.Components;

namespace Telmetra.StarDynasties.Engine.Simulation.ArrestDom.Components {
    [AttachOnEnable(typeof(Character))]
    [AttachOnEnable(typeof(House))]  
    internal class ReleasedEvent : EntityEvent<ReleasedEventArgs> {
    }
}
