/*
 * Event component carrying HouseHomeSystemChangedEventArgs. It attaches when a StarSystem is
 * created or a House is enabled, and adds no behaviour of its own.
 */
using Telmetra.StarDynasties.Engine.DomainComponentModel;

namespace Telmetra.StarDynasties.Engine.Simulation.Core.Events
{
    [AttachOnCreate(typeof(StarSystem), false), AttachOnEnable(typeof(House), false)]
    class HouseHomeSystemChangedEvent : EntityEvent<Events.HouseHomeSystemChangedEventArgs>
    {
    }
}
