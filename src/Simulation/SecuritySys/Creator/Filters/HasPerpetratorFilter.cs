/*
 * Story filter on secrets, linked to a chosen character, that passes when that character is among
 * the secret's perpetrators.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.Creator.Story.Context.Elements;
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;
using Telmetra.StarDynasties.Engine.SecuritySys;

namespace Telmetra.StarDynasties.Engine.Simulation.SecuritySys.Creator.Filters
{
    internal class HasPerpetratorFilter : FilterOnRelationship<Secret, Character>
    {
        public HasPerpetratorFilter() : base("Character")
        {
        }

        /// <summary>
        /// If the linked character is not set, the filter fails rather than matching every secret.
        /// </summary>
        public override bool PassesFilter(Secret secret)
        {
            Character other = OtherLink.Get();
            return other != null && secret.PerpetratorList.Contains(other);
        }

        public override string GetDescriptionScript()
        {
            return "shameful to " + OtherLink.GetDescriptionScript();
        }
    }
}
