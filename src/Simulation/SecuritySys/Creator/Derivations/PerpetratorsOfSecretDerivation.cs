/*
 * Maps a secret to the characters on its perpetrator list, and labels the result with the prefix
 * "the perpetrators of ".
 */
using Telmetra.StarDynasties.Engine.Creator;
using Telmetra.StarDynasties.Engine.Creator.Story.Context.Elements;

namespace Telmetra.StarDynasties.Engine.Simulation.SecuritySys.Creator.Derivations
{
    /// <summary>
    /// Derives perpetrators of the given secret
    /// </summary>
    internal class PerpetratorsOfSecretDerivation : Derivation<Character, Engine.SecuritySys.Secret>
    {
        protected override void Derive(Engine.SecuritySys.Secret secret)
        {
            AddDerived(secret.PerpetratorList);
        }

        protected override string GetLogicalMultiplesScriptPrefix()
        {
            return "the perpetrators of ";
        }
    }
}
