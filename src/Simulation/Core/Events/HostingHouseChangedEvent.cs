/*
 * Event component carrying HostingHouseChangedEventArgs, attached when a Character is created.
 */
using Telmetra.StarDynasties.Engine.DomainComponentModel;

namespace Telmetra.StarDynasties.Engine.Simulation.Core.Events
{
    [AttachOnCreate(typeof(Character), false)]
    class HostingHouseChangedEvent : EntityEvent<Events.HostingHouseChangedEventArgs>
    {
    }
}
