/*
 * Declares the league-level event that LeagueProximity publishes when its nearby systems change,
 * and the arguments naming the league and its systems.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Simulation.Core;

namespace Telmetra.StarDynasties.Engine.Simulation.ProximitySys.Components
{
    [AttachOnCreate(typeof(League), false)]
    [DetachOnDisable(false)]
    internal class NearbySystemsOfLeagueChangedEvent : EntityEvent<NearbySystemsOfLeagueChangedEventArgs> { }
    internal class NearbySystemsOfLeagueChangedEventArgs
    {
        public readonly League League;
        /// <summary>
        /// LeagueProximity passes its own internal list here, so this reference reflects the
        /// league's later updates to that list.
        /// </summary>
        public readonly IList<StarSystem> NearbySystems;

        public NearbySystemsOfLeagueChangedEventArgs(League league, IList<StarSystem> nearbySystems)
        {
            League = league;
            NearbySystems = nearbySystems;
        }
    }
}
