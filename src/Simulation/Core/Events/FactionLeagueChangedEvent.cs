/*
 * Event component carrying FactionLeagueChangedEventArgs. It attaches on creation of a Faction or
 * a League and adds no behaviour of its own.
 */
using Telmetra.StarDynasties.Engine.DomainComponentModel;

namespace Telmetra.StarDynasties.Engine.Simulation.Core.Events
{
    [AttachOnCreate(typeof(Faction), false)]
    [AttachOnCreate(typeof(Data.Entities.League), false)]
    [DetachOnDisable(false)]
    class FactionLeagueChangedEvent : EntityEvent<FactionLeagueChangedEventArgs>
    {
    }
}
