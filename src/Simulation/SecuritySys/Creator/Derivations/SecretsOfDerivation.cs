/*
 * Maps a character to the secrets on that character's SecretList, which the help text describes as
 * secrets the character perpetrated, and labels the result with the prefix "the secrets of ".
 */
using Telmetra.StarDynasties.Engine.Creator;
using Telmetra.StarDynasties.Engine.Creator.Story.Context.Elements;
using Telmetra.StarDynasties.Engine.SecuritySys;

namespace Telmetra.StarDynasties.Engine.Simulation.SecuritySys.Creator.Derivations
{
    /// <summary>
    /// Derives secrets of the given character
    /// </summary>
    internal class SecretsOfDerivation : Derivation<Engine.SecuritySys.Secret, Character>
    {
        /// <summary>
        /// Constructs a new SecretsOfDerivation
        /// </summary>
        public SecretsOfDerivation()
        {
            HelpInfo = "Secrets where the given character was a perpetrator";
        }

        protected override void Derive(Character character)
        {
            Engine.SecuritySys.CharacterSecrets secrets = character.Get<Engine.SecuritySys.CharacterSecrets>();
            // A character with no CharacterSecrets component derives nothing.
            if (secrets == null)
                return;

            // SecretList is read here, while KnownSecretsOfDerivation reads KnownSecretList from
            // the same component.
            AddDerived(secrets.SecretList);
        }

        protected override string GetLogicalMultiplesScriptPrefix()
        {
            return "the secrets of ";
        }
    }
}
