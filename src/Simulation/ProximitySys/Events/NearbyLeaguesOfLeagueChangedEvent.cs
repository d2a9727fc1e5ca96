/*
 * An entity event for a league whose arguments carry that league and the leagues nearby to it. It
 * is attached when a league is enabled.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Simulation.ProximitySys.Components;

namespace Telmetra.StarDynasties.Engine.Simulation.ProximitySys.Events
{
    [AttachOnEnable(typeof(Data.Entities.League), false)]
    class NearbyLeaguesOfLeagueChangedEvent : EntityEvent<NearbyLeaguesOfLeagueChangedEventArgs>
    {

    }

    class NearbyLeaguesOfLeagueChangedEventArgs
    {
        public readonly League League;
        /// <summary>
        /// Only the reference is readonly. Handlers share the same list object the raiser passed
        /// in.
        /// </summary>
        public readonly IList<League> NearbyLeagues;

        public NearbyLeaguesOfLeagueChangedEventArgs(League league, IList<League> nearbyLeagues)
        {
            this.League = league;
            this.NearbyLeagues = nearbyLeagues;
        }
    }
}
