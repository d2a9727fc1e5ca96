/*
 * Answers which star systems, factions and leagues are nearby, both as lists and as per-item
 * tests, in a plain and a masked form.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Data.Entities;

namespace Telmetra.StarDynasties.Engine.Simulation.ProximitySys
{
    internal interface IProximityChecker
    {
        IList<StarSystem> NearbySystemList { get; }
        IList<Faction> NearbyFactionList { get; }
        IList<League> NearbyLeagueList { get; }

        bool IsNearbyTo(StarSystem starSystem);
        bool IsNearbyTo(Faction faction);
        bool IsNearbyTo(League league);

        /// <summary>
        /// The masked members mirror the plain ones one for one, so a change to one set usually
        /// needs the matching change in the other.
        /// </summary>
        IList<StarSystem> MaskedNearbySystemList { get; }
        IList<Faction> MaskedNearbyFactionList { get; }
        IList<League> MaskedNearbyLeagueList { get; }

        bool IsNearbyToMasked(StarSystem starSystem);
        bool IsNearbyToMasked(Faction faction);
        bool IsNearbyToMasked(League league);
    }
}
