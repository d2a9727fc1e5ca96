/*
 * Maps a character to the secrets on that character's known-secret list, and labels the result
 * with the prefix "the secrets known by ".
 */
using Telmetra.StarDynasties.Engine.Creator;
using Telmetra.StarDynasties.Engine.Creator.Story.Context.Elements;
using Telmetra.StarDynasties.Engine.SecuritySys;

namespace Telmetra.StarDynasties.Engine.Simulation.SecuritySys.Creator.Derivations
{
    /// <summary>
    /// Derives secrets known by the given character
    /// </summary>
    internal class KnownSecretsOfDerivation : Derivation<Engine.SecuritySys.Secret, Character>
    {
        protected override void Derive(Character character)
        {
            Engine.SecuritySys.CharacterSecrets secrets = character.Get<Engine.SecuritySys.CharacterSecrets>();
            // A character with no CharacterSecrets component yields no secrets instead of failing.
            if (secrets == null)
                return;

            AddDerived(secrets.KnownSecretList);
        }

        protected override string GetLogicalMultiplesScriptPrefix()
        {
            return "the secrets known by ";
        }
    }
}
