using Telmetra.StarDynasties.Engine.Claims;
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;
using Telmetra.StarDynasties.Engine.Simulation.Claims.Components;

namespace Telmetra.StarDynasties.Engine.Simulation.Claims.Creator.Filters
{
    /// <summary>
    /// Base for filters testing a ruler's ruling claim on the system they rule; each subclass fixes
    /// the exact strength required.
    /// </summary>
    internal abstract class HasClaimOwnRulingFilter : Filter<Character>
    {
        protected abstract ClaimStrength Strength { get; }

        public override bool PassesFilter(Character character)
        {
            if (character != null)
            {
                // Non-rulers always fail, so the None variant matches only rulers lacking such a
                // claim.
                if (character.IsRuler())
                {
                    CharacterClaims characterClaims = character.Get<CharacterClaims>();
                    if (characterClaims != null)
                    {
                        // A ruler's house rules its home system, so that is the system the claim
                        // is read on.
                        return characterClaims.GetRulingClaimStrength(character.GetHomeSystem()) == this.Strength;
                    }
                }
            }
            return false;
        }
    }

    internal class IsBaronUpstart : HasClaimOwnRulingFilter
    {
        protected override ClaimStrength Strength => ClaimStrength.None;

        public override string GetDescriptionScript()
        {
            return "an upstart baron";
        }
    }

    internal class IsBaronCredible : HasClaimOwnRulingFilter
    {
        protected override ClaimStrength Strength => ClaimStrength.Weak;

        public override string GetDescriptionScript()
        {
            return "a credible baron";
        }
    }

    internal class IsBaronRightful : HasClaimOwnRulingFilter
    {
        protected override ClaimStrength Strength => ClaimStrength.Strong;

        public override string GetDescriptionScript()
        {
            return "a rightful baron";
        }
    }
}
