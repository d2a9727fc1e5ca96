/*
 * Declares the arrested event, carrying ArrestedEventArgs, which is attached to characters and
 * houses on enable.
 */
using Telmetra.StarDynasties.Engine.DomainComponentModel;

namespace Telmetra.StarDynasties.Engine.Simulation.ArrestDom.Components
{
    [AttachOnEnable(typeof(Character))]
    [AttachOnEnable(typeof(House))]
    internal class ArrestedEvent : EntityEvent<ArrestedEventArgs>
    {
        public ArrestedEvent()
        {
        }
    }
}
