/*
 * Story filter on characters, linked to a chosen secret, that passes when the character is one of
 * the secret's perpetrators; an unset secret fails.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;
using Telmetra.StarDynasties.Engine.SecuritySys;

namespace Telmetra.StarDynasties.Engine.Simulation.SecuritySys.Creator.Filters
{
    internal class IsPerpetratorOfSecretFilter : FilterOnRelationship<Character, Secret>
    {
        public IsPerpetratorOfSecretFilter() : base("Secret")
        {
        }

        public override bool PassesFilter(Character character)
        {
            Secret other = OtherLink.Get();
            return other != null && other.PerpetratorList.Contains(character);
        }

        public override string GetDescriptionScript()
        {
            return "the perpetrator of a particular secret";
        }
    }
}
