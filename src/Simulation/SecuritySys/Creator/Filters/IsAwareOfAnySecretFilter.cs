/*
 * Story filter that passes a character who knows at least one secret, going by the character's
 * known-secret list.
 */
using System.Linq;
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;
using Telmetra.StarDynasties.Engine.SecuritySys;

namespace Telmetra.StarDynasties.Engine.Simulation.SecuritySys.Creator.Filters
{
    internal class IsAwareOfAnySecretFilter : Filter<Character>
    {
        public override bool PassesFilter(Character character)
        {
            var secrets = character.Get<CharacterSecrets>();
            // No CharacterSecrets component means the character fails.
            return secrets != null && secrets.KnownSecretList.Any();
        }

        public override string GetDescriptionScript()
        {
            return "aware of any secret";
        }

        public IsAwareOfAnySecretFilter() : base(null, null)
        {
        }
    }
}
