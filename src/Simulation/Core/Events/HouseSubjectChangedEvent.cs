/*
 * Event component carrying HouseSubjectChangedEventArgs, attached when a House is enabled.
 */
using Telmetra.StarDynasties.Engine.DomainComponentModel;

namespace Telmetra.StarDynasties.Engine.Simulation.Core.Events
{
    [AttachOnEnable(typeof(House), false)]
    class HouseSubjectChangedEvent : EntityEvent<Events.HouseSubjectChangedEventArgs>
    {
    }
}
