/*
 * Story filter on characters, linked to a chosen secret, that passes when the character is in that
 * secret's aware list; an unset secret fails.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;
using Telmetra.StarDynasties.Engine.SecuritySys;

namespace Telmetra.StarDynasties.Engine.Simulation.SecuritySys.Creator.Filters
{
    internal class IsAwareOfSpecificSecretFilter : FilterOnRelationship<Character, Secret>
    {
        public IsAwareOfSpecificSecretFilter() : base("Secret")
        {
        }

        public override bool PassesFilter(Character character)
        {
            Secret other = OtherLink.Get();
            return other != null && other.AwareCharacterList.Contains(character);
        }

        public override string GetDescriptionScript()
        {
            return "aware of a particular secret";
        }
    }
}
