/*
 * Maps a league to the faction in its MasterFaction property, adding one result per league, with
 * "the master faction of " as the script prefix.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Context.Elements;
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.Persistence;

namespace Telmetra.StarDynasties.Engine.Simulation.Core.Creator.Derivations
{
    /// <summary>
    /// Returns the master faction of a league
    /// </summary>
    internal class MasterFactionOf : Derivation<Faction, League>
    {
        protected override void Derive(League league)
        {
            AddDerived(league.MasterFaction);
        }

        protected override string GetLogicalMultiplesScriptPrefix()
        {
            return "the master faction of ";
        }
    }
}
