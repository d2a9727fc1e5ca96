using Telmetra.StarDynasties.Engine.Creator.Story.Filter;
using Telmetra.StarDynasties.Engine.SecuritySys;

namespace Telmetra.StarDynasties.Engine.Simulation.SecuritySys.Creator.Filters
{
    /// <summary>
    /// Story filter on secrets, linked to a chosen character, that passes when that character is
    /// aware of the secret, the reverse direction of IsAwareOfSpecificSecretFilter.
    /// </summary>
    internal class IsKnownByFilter : FilterOnRelationship<Secret, Character>
    {
        public override bool PassesFilter(Secret secret)
        {
            Character other = OtherLink.Get();
            return other != null && secret.AwareCharacterList.Contains(other);
        }

        public override string GetDescriptionScript()
        {
            // With no character linked, no description text is given.
            if (OtherLink.HasValue)
            {
                return "known by " + OtherLink.GetDescriptionScript();
            }
            return null;
        }

        public IsKnownByFilter() : base(null)
        {
        }
    }
}
