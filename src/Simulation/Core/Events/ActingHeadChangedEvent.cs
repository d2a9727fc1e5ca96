/*
 * Declares the event raised on a House when its acting head changes. Its args carry the house, the
 * previous and new head, and an optional list of characters to exclude, which is null when the
 * caller leaves it out.
 */
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using System.Collections.Generic;

namespace Telmetra.StarDynasties.Engine.Simulation.Core.Events
{
    [AttachOnEnable(typeof(House), false)]
    class ActingHeadChangedEvent : EntityEvent<ActingHeadChangedEventArgs>
    {
    }

    class ActingHeadChangedEventArgs
    {
        public readonly House House;
        public readonly Character PrevActingHead;
        public readonly Character NewActingHead;
        public readonly IList<Character> ExcludeCharList;

        public ActingHeadChangedEventArgs(House house, Character prevActingHead, Character newActingHead, IList<Character> excludeCharList = null)
        {
            House = house;
            PrevActingHead = prevActingHead;
            NewActingHead = newActingHead;
            ExcludeCharList = excludeCharList;
        }
    }
}
