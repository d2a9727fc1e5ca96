/*
 * Immutable payload for a faction leaving one league and joining another. The constructor fixes
 * all three fields, and the type is not pooled.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.Core.Events
{
    class FactionLeagueChangedEventArgs
    {
        public readonly Faction Faction;
        public readonly Data.Entities.League PrevLeague;
        public readonly Data.Entities.League NewLeague;

        public FactionLeagueChangedEventArgs(Faction faction, Data.Entities.League prevLeague, Data.Entities.League newLeague)
        {
            Faction = faction;
            PrevLeague = prevLeague;
            NewLeague = newLeague;
        }
    }
}
