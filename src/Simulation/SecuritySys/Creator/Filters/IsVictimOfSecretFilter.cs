/*
 * Story filter on characters, linked to a chosen secret, that passes when the character is one of
 * its victims; an unset secret fails.
 */
using System.Linq;
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;
using Telmetra.StarDynasties.Engine.SecuritySys;

namespace Telmetra.StarDynasties.Engine.Simulation.SecuritySys.Creator.Filters
{
    internal class IsVictimOfSecretFilter : FilterOnRelationship<Character, Secret>
    {
        public IsVictimOfSecretFilter() : base("Secret")
        {
        }

        public override bool PassesFilter(Character character)
        {
            Secret other = OtherLink.Get();
            return other != null && other.Victims.Contains(character);
        }

        public override string GetDescriptionScript()
        {
            return "the victim of a particular secret";
        }
    }
}
