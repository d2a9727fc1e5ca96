/*
 * Maps a character to its league through GetLeague, adding one result per input, and supplies "the
 * league of " as the prefix for script text.
 */
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.Creator.Story.Context.Elements;

namespace Telmetra.StarDynasties.Engine.Simulation.Core.Creator.Derivations
{
    /// <summary>
    /// Returns the league of the given character
    /// </summary>
    internal class LeagueOfCharacterDerivation : Derivation<League, Character>
    {
        protected override void Derive(Character character)
        {
            AddDerived(character.GetLeague());
        }

        protected override string GetLogicalMultiplesScriptPrefix()
        {
            return "the league of ";
        }
    }
}
