/*
 * Maps a secret to every character on its aware list, and labels such a result in script text with
 * the prefix "the characters aware of ".
 */
using Telmetra.StarDynasties.Engine.Creator;
using Telmetra.StarDynasties.Engine.Creator.Story.Context.Elements;

namespace Telmetra.StarDynasties.Engine.Simulation.SecuritySys.Creator.Derivations
{
    /// <summary>
    /// Derives the characters aware of the given secret
    /// </summary>
    internal class AwareOfSecretDerivation : Derivation<Character, Engine.SecuritySys.Secret>
    {
        protected override void Derive(Engine.SecuritySys.Secret secret)
        {
            AddDerived(secret.AwareCharacterList);
        }

        protected override string GetLogicalMultiplesScriptPrefix()
        {
            return "the characters aware of ";
        }
    }
}
