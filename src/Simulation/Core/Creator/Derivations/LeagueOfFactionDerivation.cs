/*
 * Maps a faction to the league held in its League property, adding one result per input, with "the
 * league of " as the script prefix.
 */
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.Creator.Story.Context.Elements;
using Telmetra.StarDynasties.Engine.Persistence;

namespace Telmetra.StarDynasties.Engine.Simulation.Core.Creator.Derivations
{
    /// <summary>
    /// Returns the league of the given faction
    /// </summary>
    internal class LeagueOfFactionDerivation : Derivation<League, Faction>
    {
        protected override void Derive(Faction faction)
        {
            // Reads the property directly, unlike the house, character and star system variants,
            // which call GetLeague.
            AddDerived(faction.League);
        }

        protected override string GetLogicalMultiplesScriptPrefix()
        {
            return "the league of ";
        }
    }
}
