/*
 * Story filter that passes a character whose claim competes with a claim held by the linked other
 * character. The claims domain is cached from the game in OnRefsUpdated. PassesFilter asks it
 * whether the two characters are claim competitors.
 */
using Telmetra.StarDynasties.Engine.Claims;
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;

namespace Telmetra.StarDynasties.Engine.Simulation.Claims.Creator.Filters
{
    internal class IsClaimCompetitorToFilter : FilterOnRelationship<Character, Character>
    {
        private ClaimsDom ClaimsDom;

        /// <summary>
        /// The relationship link is created with a null name.
        /// </summary>
        public IsClaimCompetitorToFilter() : base((string)null)
        {
            this.HelpInfo = "Does this character have a claim that competes with a claim that the other character has?";
        }

        protected override void OnRefsUpdated()
        {
            base.OnRefsUpdated();
            // Left null when no game is attached. PassesFilter then reaches ClaimsDom only when
            // the other character resolves.
            this.ClaimsDom = this.Game?.Domains.Get<ClaimsDom>();
        }

        public override bool PassesFilter(Character character)
        {
            Character other = this.OtherLink.Get();
            // If the other character is null, the result is false. The tested character is passed
            // on without a check here.
            return other != null && this.ClaimsDom.AreClaimCompetitors(character, other);
        }

        public override string GetDescriptionScript()
        {
            return "a competitor to " + this.OtherLink.GetDescriptionScript() + " on a claim";
        }
    }
}
