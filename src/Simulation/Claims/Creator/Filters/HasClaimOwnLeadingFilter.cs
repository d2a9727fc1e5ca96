/*
 * Filters that compare a faction leader's leading claim on their own faction with one exact
 * strength. The abstract base does the check, and each subclass supplies the required strength
 * plus its own description. None, Weak and Strong are labelled upstart, credible and rightful
 * duke.
 */
using Telmetra.StarDynasties.Engine.Claims;
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;
using Telmetra.StarDynasties.Engine.Simulation.Claims.Components;

namespace Telmetra.StarDynasties.Engine.Simulation.Claims.Creator.Filters
{
    internal abstract class HasClaimOwnLeadingFilter : Filter<Character>
    {
        protected abstract ClaimStrength Strength { get; }

        /// <summary>
        /// Returns false for a null character, a character who is not a leader or a character
        /// without a CharacterClaims component.
        /// </summary>
        public override bool PassesFilter(Character character)
        {
            if (character != null)
            {
                if (character.IsLeader())
                {
                    CharacterClaims characterClaims = character.Get<CharacterClaims>();
                    if (characterClaims != null)
                    {
                        // The check is strict equality, not a minimum. A leader with a Strong
                        // claim fails the Weak test and passes only the Strong one.
                        return characterClaims.GetLeadingClaimStrength(character.GetFaction()) == this.Strength;
                    }
                }
            }
            return false;
        }
    }

    internal class IsDukeUpstart : HasClaimOwnLeadingFilter
    {
        /// <summary>
        /// Matches leaders whose leading claim strength on their own faction reads None.
        /// </summary>
        protected override ClaimStrength Strength => ClaimStrength.None;

        public override string GetDescriptionScript()
        {
            return "an upstart duke";
        }
    }

    internal class IsDukeCredible : HasClaimOwnLeadingFilter
    {
        /// <summary>
        /// Matches only an exact Weak strength.
        /// </summary>
        protected override ClaimStrength Strength => ClaimStrength.Weak;

        public override string GetDescriptionScript()
        {
            return "a credible duke";
        }
    }

    internal class IsDukeRightful : HasClaimOwnLeadingFilter
    {
        /// <summary>
        /// Matches only an exact Strong strength.
        /// </summary>
        protected override ClaimStrength Strength => ClaimStrength.Strong;

        public override string GetDescriptionScript()
        {
            return "a rightful duke";
        }
    }
}
