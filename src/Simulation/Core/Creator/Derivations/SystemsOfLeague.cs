/*
 * Maps a league to the star systems returned by its GetSystems, adding them as one group, with
 * "the systems within " as the script prefix.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Context.Elements;
using Telmetra.StarDynasties.Engine.Data.Entities;

namespace Telmetra.StarDynasties.Engine.Simulation.Core.Creator.Derivations
{
    /// <summary>
    /// Returns the systems of a league
    /// </summary>
    internal class SystemsOfLeague : Derivation<StarSystem, League>
    {
        protected override void Derive(League league)
        {
            AddDerived(league.GetSystems());
        }

        protected override string GetLogicalMultiplesScriptPrefix()
        {
            return "the systems within ";
        }
    }
}
