/*
 * Declares an event component for factions and its argument type, which pairs a faction with the
 * list of factions nearby to it.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Simulation.Core;

namespace Telmetra.StarDynasties.Engine.Simulation.ProximitySys.Components
{
    [AttachOnCreate(typeof(Faction), false)]
    [DetachOnDisable(false)]
    internal class NearbyFactionsOfFactionChangedEvent : EntityEvent<NearbyFactionsOfFactionChangedEventArgs> { }
    internal class NearbyFactionsOfFactionChangedEventArgs
    {
        public readonly Faction Faction;
        /// <summary>
        /// The list is stored as given, without a copy, so it is the same object the publisher
        /// passed.
        /// </summary>
        public readonly IList<Faction> NearbyFactions;

        public NearbyFactionsOfFactionChangedEventArgs(Faction faction, IList<Faction> nearbyFactions)
        {
            Faction = faction;
            NearbyFactions = nearbyFactions;
        }
    }
}
