/*
 * Event component carrying FactionCapitalChangedEventArgs. It attaches on creation of a StarSystem
 * or a Faction and has no behaviour of its own.
 */
using Telmetra.StarDynasties.Engine.DomainComponentModel;

namespace Telmetra.StarDynasties.Engine.Simulation.Core.Events
{
    [AttachOnCreate(typeof(StarSystem), false)]
    [AttachOnCreate(typeof(Faction), false)]
    [DetachOnDisable(false)]
    class FactionCapitalChangedEvent : EntityEvent<FactionCapitalChangedEventArgs>
    {
    }
}
