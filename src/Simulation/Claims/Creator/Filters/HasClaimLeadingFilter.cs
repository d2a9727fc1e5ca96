/*
 * Story filter that passes a character holding a leading claim on the linked faction, optionally
 * of one exact strength. The constructor sets the help text and adds an Any/Weak/Strong selector.
 * PassesFilter reads the strength through the character's CharacterClaims component. It returns
 * false for a null character, a null faction, a missing component or a strength of None.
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
    internal class HasClaimLeadingFilter : FilterOnRelationship<Character, Faction>
    {
        /// <summary>
        /// Any accepts any strength other than None. Weak and Strong each require that exact
        /// strength.
        /// </summary>
        [Obfuscation(Exclude = true)]
        private enum MatchType { Any, Weak, Strong }

        private StoryEnumSelectionNode<MatchType> MatchTypeSelection;

        public HasClaimLeadingFilter() : base("Faction")
        {
            this.HelpInfo = "A leading claim is a character's claim to be the duke of a faction";
            this.AddFixedChild(this.MatchTypeSelection = new StoryEnumSelectionNode<MatchType>("Claim"));
        }

        public override bool PassesFilter(Character character)
        {
            if (character != null)
            {
                Faction faction = this.OtherLink.Get();
                if (faction != null)
                {
                    CharacterClaims characterClaims = character.Get<CharacterClaims>();
                    if (characterClaims != null)
                    {
                        // A strength of None is rejected before the switch, so Any never matches a
                        // character without a claim.
                        ClaimStrength strength = characterClaims.GetLeadingClaimStrength(faction);
                        if (strength != ClaimStrength.None)
                        {
                            // For example, with Strong selected, a Weak claim returns false and a
                            // Strong claim returns true.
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
            // This is reached when any lookup fails or the strength is None.
            return false;
        }

        public override string GetDescriptionScript()
        {
            // The text does not mention the selected strength, so Any, Weak and Strong all read
            // the same.
            return "a claimant on " + this.OtherLink.GetDescriptionScript();
        }
    }
}
