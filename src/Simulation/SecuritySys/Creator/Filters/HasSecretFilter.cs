/*
 * Story filter on characters that checks for secrets they hold. With no other character linked,
 * any secret at all passes; with one linked, the character needs at least one secret that the
 * other is not aware of.
 */
using System;
using System.Linq;
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;
using Telmetra.StarDynasties.Engine.SecuritySys;

namespace Telmetra.StarDynasties.Engine.Simulation.SecuritySys.Creator.Filters
{
    internal class HasSecretFilter : FilterOnRelationship<Character, Character>
    {
        private const string _HelpInfo = "Matches if the given character has an unrevealed secret.  If an other character \r\n" +
                      "is specified, matches only if they have at least one secret the other character \r\n" +
                      "is not aware of.";
        
        public HasSecretFilter() : base(null,
                                        _HelpInfo,
                                        "Other Character",
                                        true)
        {
        }

        /// <summary>
        /// A character without a CharacterSecrets component never passes.
        /// </summary>
        public override bool PassesFilter(Character character)
        {
            var secrets = character.Get<CharacterSecrets>();

            if (secrets == null)
            {
                return false;
            }
            
            var otherCharacter = OtherLink.Get();
            if (otherCharacter == null)
            {
                // The list is checked only for being non-empty; the revealed state of its secrets
                // is not tested here.
                return secrets.SecretList.Any();
            }

            // Example: secrets A and B, where the other knows A only; B makes this true, and if
            // the other knew both it would be false.
            return secrets.SecretList.Any(s => !s.AwareCharacterList.Contains(otherCharacter));
        }

        public override string GetDescriptionScript()
        {
            return "hiding at least one secret" + (OtherLink.HasValue ? " that " + OtherLink.GetDescriptionScript() + " is aware of" : "");
        }
    }
}
