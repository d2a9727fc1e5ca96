/*
 * Factory methods that assemble a Fleet for a faction or league at a location, returning null when
 * the sovereign cannot field one. Each creates a fleet led by the faction's leading house or the
 * league's archon house. It then adds each ruling house that passes CanAddAsParticipant. Overloads
 * without isAttacking treat the fleet as attacking when the location belongs to a different
 * faction or league. FromSovereign sends any faction in a league to its league, while FromDomain
 * does so only for the master faction.
 */
using Telmetra.StarDynasties.Engine.Data.Entities;

namespace Telmetra.StarDynasties.Engine.Simulation.Military
{
    internal static class FleetHelper
    {
        /// <summary>
        /// The faction must be alive, with a capital it still owns and a ruling house there.
        /// </summary>
        private static bool CanCreateFleet(Faction faction)
        {
            return faction != null
                && faction.IsAlive() == true
                && faction.CapitalSystem != null
                && faction.CapitalSystem.Faction == faction
                && faction.CapitalSystem.RulingHouse != null;
        }
        public static Fleet FromFaction(Game game, Faction faction, StarSystem location, bool isAttacking)
        {
            if (CanCreateFleet(faction) == false)
            {
                return null;
            }
            var leadingCharacter = faction.GetCurrentLeader();
            var fleet = new Fleet(game, faction.GetLeadingHouse(), null, location, isAttacking);
            foreach (var memberHouse in faction.GetRulingHouses())
            {
                if (fleet.CanAddAsParticipant(memberHouse) == true)
                {
                    fleet.Add(memberHouse);
                }
            }
            return fleet;
        }
        public static Fleet FromFaction(Game game, Faction faction, StarSystem location)
        {
            // For example, a faction fielding a fleet at one of its own systems gets isAttacking
            // false.
            return FromFaction(game, faction, location, location.Faction != faction);
        }
        /// <summary>
        /// The league must be enabled, its master faction must be able to field a fleet, and that
        /// faction must point back to this league.
        /// </summary>
        private static bool CanCreateFleet(League league)
        {
            return league != null 
                && league.IsEnabled == true
                && CanCreateFleet(league.MasterFaction) == true
                && league.MasterFaction.League == league;
        }
        public static Fleet FromLeague(Game game, League league, StarSystem location, Faction excludeFaction, bool isAttacking)
        {
            if (CanCreateFleet(league) == false)
            {
                return null;
            }
            var leadingCharacter = league.GetCurrentArchon();
            var fleet = new Fleet(game, league.GetArchonHouse(), null, location, isAttacking);
            foreach (var faction in league.FactionList)
            {
                // The excluded faction contributes no houses at all.
                if (faction == excludeFaction)
                {
                    continue;
                }
                // For the master faction only its ruling houses are added; other factions add
                // their leading house first and then their ruling houses.
                if (faction.IsMasterFaction() == true)
                {
                    foreach (var memberHouse in faction.GetRulingHouses())
                    {
                        if (memberHouse != null && fleet.CanAddAsParticipant(memberHouse) == true)
                        {
                            fleet.Add(memberHouse);
                        }
                    }
                }
                else
                {
                    var leadingHouse = faction.GetLeadingHouse();
                    leadingHouse.GetCurrentHead();
                    if (leadingHouse != null && fleet.CanAddAsParticipant(leadingHouse) == true)
                    {
                        fleet.Add(leadingHouse);
                    }
                    foreach (var memberHouse in faction.GetRulingHouses())
                    {
                        // A house already added as leading house is rejected here by
                        // CanAddAsParticipant, so it is not added twice.
                        if (memberHouse != null && fleet.CanAddAsParticipant(memberHouse) == true)
                        {
                            fleet.Add(memberHouse);
                        }
                    }
                }
            }
            return fleet;
        }
        public static Fleet FromLeague(Game game, League league, StarSystem location, Faction excludeFaction = null)
        {
            return FromLeague(game, league, location, excludeFaction, (league != location.GetLeague()));
        }
        public static Fleet FromSovereign(Game game, Faction faction, StarSystem location, bool isAttacking)
        {
            if (faction.League != null)
            {
                return FromLeague(game, faction.League, location, null, isAttacking);
            }
            return FromFaction(game, faction, location, isAttacking);
        }
        public static Fleet FromSovereign(Game game, Faction faction, StarSystem location)
        {
            if (faction.League != null)
            {
                return FromLeague(game, faction.League, location);
            }
            return FromFaction(game, faction, location);
        }
        /// <summary>
        /// Only the master faction fields its league; other league members field a fleet of their
        /// own faction.
        /// </summary>
        public static Fleet FromDomain(Game game, Faction faction, StarSystem location, bool isAttacking)
        {
            if (faction.IsMasterFaction() == true)
            {
                return FromLeague(game, faction.League, location, null, isAttacking);
            }
            return FromFaction(game, faction, location, isAttacking);
        }
        public static Fleet FromDomain(Game game, Faction faction, StarSystem location)
        {
            if (faction.IsMasterFaction() == true)
            {
                return FromLeague(game, faction.League, location);
            }
            return FromFaction(game, faction, location);
        }
    }
}
