/*
 * Declares the faction-level event for changes in nearby star systems, together with arguments
 * holding the faction and its nearby system list.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Simulation.Core;

namespace Telmetra.StarDynasties.Engine.Simulation.ProximitySys.Components
{
    [AttachOnCreate(typeof(Faction), false)]
    [DetachOnDisable(false)]
    internal class NearbySystemsOfFactionChangedEvent : EntityEvent<NearbySystemsOfFactionChangedEventArgs> { }
    internal class NearbySystemsOfFactionChangedEventArgs
    {
        public readonly Faction Faction;
        /// <summary>
        /// Holds the publisher's list reference as given; no copy is taken.
        /// </summary>
        public readonly IList<StarSystem> NearbySystemList;

        public NearbySystemsOfFactionChangedEventArgs(Faction faction, IList<StarSystem> nearbySystemList)
        {
            Faction = faction;
            NearbySystemList = nearbySystemList;
        }
    }
}
