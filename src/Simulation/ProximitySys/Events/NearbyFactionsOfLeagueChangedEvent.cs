/*
 * An entity event for a league whose arguments carry that league and a list of its nearby
 * factions. The attribute attaches it when a league is enabled.
 */
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Simulation.ProximitySys.Components;
using System.Collections.Generic;

namespace Telmetra.StarDynasties.Engine.Simulation.ProximitySys.Events
{
    [AttachOnEnable(typeof(Data.Entities.League), false)]
    class NearbyFactionsOfLeagueChangedEvent : EntityEvent<NearbyFactionsOfLeagueChangedEventArgs>
    {

    }

    class NearbyFactionsOfLeagueChangedEventArgs
    {
        public readonly Data.Entities.League League;
        /// <summary>
        /// Only the list reference is kept. A later change to that list by whoever raised the event
        /// is seen by handlers.
        /// </summary>
        public readonly IList<Faction> NearbyFactions;

        public NearbyFactionsOfLeagueChangedEventArgs(Data.Entities.League league, IList<Faction> nearbyFactions)
        {
            this.League = league;
            this.NearbyFactions = nearbyFactions;
        }
    }
}
