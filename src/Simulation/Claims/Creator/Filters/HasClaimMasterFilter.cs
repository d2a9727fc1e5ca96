/*
 * Story filter that passes a faction holding a master claim on the linked vassal faction,
 * optionally of a given strength. PassesFilter reads the strength from the tested faction's
 * FactionClaims component with GetMasterAsMasterClaimStrength, passing the linked faction. A null
 * tested faction, a null link, a missing component or a strength of None each yields false.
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
    internal class HasClaimMasterFilter : FilterOnRelationship<Faction, Faction>
    {
        /// <summary>
        /// Any accepts Weak or Strong. Weak and Strong each demand an exact match.
        /// </summary>
        [Obfuscation(Exclude = true)]
        private enum MatchType { Any, Weak, Strong }

        private StoryEnumSelectionNode<MatchType> MatchTypeSelection;

        public HasClaimMasterFilter() : base("Vassal Faction")
        {
            this.AddFixedChild(this.MatchTypeSelection = new StoryEnumSelectionNode<MatchType>("Claim"));
        }

        public override bool PassesFilter(Faction faction)
        {
            if (faction != null)
            {
                Faction other = this.OtherLink.Get();
                if (other != null)
                {
                    FactionClaims factionClaims = faction.Get<FactionClaims>();
                    if (factionClaims != null)
                    {
                        // The tested faction is treated as the master here, and the linked faction
                        // is the one claimed.
                        ClaimStrength strength = factionClaims.GetMasterAsMasterClaimStrength(other);
                        if (strength != ClaimStrength.None)
                        {
                            // None has already been excluded, so with Weak selected, a Strong
                            // claim fails and a Weak claim passes.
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
            // This is reached for every failed lookup and for a strength of None.
            return false;
        }

        public override string GetDescriptionScript()
        {
            // The description ignores the selected strength.
            return "a claimant on " + this.OtherLink.GetDescriptionScript();
        }
    }
}
