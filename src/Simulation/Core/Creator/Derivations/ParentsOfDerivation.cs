/*
 * Yields a character's parents as two separate results, father first and then mother.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Context.Elements;
using Telmetra.StarDynasties.Engine.Persistence;

namespace Telmetra.StarDynasties.Engine.Simulation.Core.Creator.Derivations
{
    /// <summary>
    /// Returns the parents of the character
    /// </summary>
    internal class ParentsOfDerivation : Derivation<Character, Character>
    {
        protected override void Derive(Character character)
        {
            // Two separate AddDerived calls make each parent a distinct entry, added in this
            // order.
            AddDerived(character.Father);
            AddDerived(character.Mother);
        }

        protected override string GetLogicalMultiplesScriptPrefix()
        {
            return "the parents of ";
        }
    }
}
