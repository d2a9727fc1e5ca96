/*
 * Maps a secret to the characters in its Victims collection, and labels the result with the prefix
 * "the victims of ".
 */
using Telmetra.StarDynasties.Engine.Creator;
using Telmetra.StarDynasties.Engine.Creator.Story.Context.Elements;

namespace Telmetra.StarDynasties.Engine.Simulation.SecuritySys.Creator.Derivations
{
    /// <summary>
    /// Derives victims of the given secret
    /// </summary>
    internal class VictimsOfSecretDerivation : Derivation<Character, Engine.SecuritySys.Secret>
    {
        protected override void Derive(Engine.SecuritySys.Secret secret)
        {
            AddDerived(secret.Victims);
        }

        protected override string GetLogicalMultiplesScriptPrefix()
        {
            return "the victims of ";
        }
    }
}
