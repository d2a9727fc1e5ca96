/*
 * Maps a house to its league through GetLeague and adds that single result. The "the league of "
 * prefix matches the other league derivations.
 */
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Creator.Story.Context.Elements;

namespace Telmetra.StarDynasties.Engine.Simulation.Core.Creator.Derivations
{
    /// <summary>
    /// Returns the league of the given house
    /// </summary>
    internal class LeagueOfHouseDerivation : Derivation<League, House>
    {
        protected override void Derive(House house)
        {
            AddDerived(house.GetLeague());
        }

        protected override string GetLogicalMultiplesScriptPrefix()
        {
            return "the league of ";
        }
    }
}
