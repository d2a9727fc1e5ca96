/*
 * An entity event for a faction whose arguments carry that faction and a list of its nearby
 * leagues. It is attached when a faction is created and detached again on disable, as the two
 * attributes declare.
 */
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Simulation.ProximitySys.Components;
using System.Collections.Generic;

namespace Telmetra.StarDynasties.Engine.Simulation.ProximitySys.Events
{
    [AttachOnCreate(typeof(Faction), false)]
    [DetachOnDisable(false)]
    class NearbyLeaguesOfFactionChangedEvent : EntityEvent<NearbyLeaguesOfFactionChangedEventArgs>
    {
        
    }

    class NearbyLeaguesOfFactionChangedEventArgs
    {
        public readonly Faction Faction;
        /// <summary>
        /// Readonly fixes only the reference. The list's contents are not copied here.
        /// </summary>
        public readonly IList<League> NearbyLeagues;

        public NearbyLeaguesOfFactionChangedEventArgs(Faction faction, IList<League> nearbyLeagues)
        {
            this.Faction = faction;
            this.NearbyLeagues = nearbyLeagues;
        }
    }
}
