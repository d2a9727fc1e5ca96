/*
 * Maps a star system to its league by calling GetLeague on it, adding one result per system. The
 * prefix "the league of " names the multiple-result case.
 */
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Creator.Story.Context.Elements;

namespace Telmetra.StarDynasties.Engine.Simulation.Core.Creator.Derivations
{
    /// <summary>
    /// Returns the league of the given star system
    /// </summary>
    internal class LeagueOfStarSystemDerivation : Derivation<League, StarSystem>
    {
        protected override void Derive(StarSystem starSystem)
        {
            AddDerived(starSystem.GetLeague());
        }

        protected override string GetLogicalMultiplesScriptPrefix()
        {
            return "the league of ";
        }
    }
}
