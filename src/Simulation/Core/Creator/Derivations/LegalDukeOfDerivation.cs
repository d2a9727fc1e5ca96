/*
 * Adds the faction's legal leader as returned by GetLegalLeader, one character per faction, and
 * uses "the legal dukes of " as the script prefix.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Context.Elements;

namespace Telmetra.StarDynasties.Engine.Simulation.Core.Creator.Derivations
{
    /// <summary>
    /// Returns the legal duke of the given faction
    /// </summary>
    internal class LegalDukeOfDerivation : Derivation<Character, Faction>
    {
        protected override void Derive(Faction faction)
        {
            AddDerived(faction.GetLegalLeader());
        }

        protected override string GetLogicalMultiplesScriptPrefix()
        {
            return "the legal dukes of ";
        }
    }
}
