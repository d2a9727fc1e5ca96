/*
 * Story filter that passes a character holding a ruling claim on the linked star system,
 * optionally of one exact strength. The constructor sets the help text and adds an Any/Weak/Strong
 * selector. PassesFilter reads the strength through the character's CharacterClaims component with
 * GetRulingClaimStrength. It returns false for a null character, a null system, a missing
 * component or a strength of None.
 */
using Telmetra.StarDynasties.Engine.Claims;
using Telmetra.StarDynasties.Engine.Creator;
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;
using Telmetra.StarDynasties.Engine.Simulation.Claims.Components;
using System.Reflection;

namespace Telmetra.StarDynasties.Engine.Simulation.Claims.Creator.Filters
{
    internal class HasClaimRulingFilter : FilterOnRelationship<Character, StarSystem>
    {
        /// <summary>
        /// Any accepts any strength except None. Weak and Strong require an exact match.
        /// </summary>
        [Obfuscation(Exclude = true)]
        private enum MatchType { Any, Weak, Strong }

        private StoryEnumSelectionNode<MatchType> MatchTypeSelection;

        public HasClaimRulingFilter() : base("Star System")
        {
            this.HelpInfo = "A 'ruling' claim is a character's claim to be the baron of a system";
            this.AddFixedChild(this.MatchTypeSelection = new StoryEnumSelectionNode<MatchType>("Claim"));
        }

        public override bool PassesFilter(Character character)
        {
            if (character != null)
            {
                StarSystem starSystem = this.OtherLink.Get();
                if (starSystem != null)
                {
                    CharacterClaims characterClaims = character.Get<CharacterClaims>();
                    if (characterClaims != null)
                    {
                        // A strength of None stops the check before the switch, so no selection
                        // passes without a claim.
                        ClaimStrength strength = characterClaims.GetRulingClaimStrength(starSystem);
                        if (strength != ClaimStrength.None)
                        {
                            // For example, a Strong ruling claim passes with Any or Strong
                            // selected, and fails with Weak.
                            switch (this.MatchTypeSelection.GetSelectedItem())
                            {
                                case MatchType.Any: return true;
                                case MatchType.Weak: return strength == ClaimStrength.Weak;
                                case MatchType.Strong: return strength == ClaimStrength.Strong;
                            }
                        }
                    }
                }
            }
            // This is reached for every unresolved link, missing component or None strength.
            return false;
        }

        public override string GetDescriptionScript()
        {
            // The text is the same whichever strength is selected.
            return "a claimant on " + this.OtherLink.GetDescriptionScript();
        }
    }
}
