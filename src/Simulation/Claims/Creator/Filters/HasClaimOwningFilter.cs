/*
 * Story filter that passes a faction holding an owning claim on the linked star system, optionally
 * of one exact strength. The constructor adds an Any/Weak/Strong selector. PassesFilter reads the
 * strength from the faction's FactionClaims component with GetOwningClaimStrength. A null faction,
 * a null system, a missing component or a strength of None makes it return false.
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
    internal class HasClaimOwningFilter : FilterOnRelationship<Faction, StarSystem>
    {
        /// <summary>
        /// Any means any strength other than None. Weak and Strong require that exact value.
        /// </summary>
        [Obfuscation(Exclude = true)]
        private enum MatchType { Any, Weak, Strong }

        private StoryEnumSelectionNode<MatchType> MatchTypeSelection;

        public HasClaimOwningFilter() : base("Star System")
        {
            this.AddFixedChild(this.MatchTypeSelection = new StoryEnumSelectionNode<MatchType>("Claim"));
        }

        public override bool PassesFilter(Faction faction)
        {
            if (faction != null)
            {
                StarSystem starSystem = this.OtherLink.Get();
                if (starSystem != null)
                {
                    FactionClaims factionClaims = faction.Get<FactionClaims>();
                    if (factionClaims != null)
                    {
                        // None is filtered out on the next line, so the switch only ever sees Weak
                        // or Strong.
                        ClaimStrength strength = factionClaims.GetOwningClaimStrength(starSystem);
                        if (strength != ClaimStrength.None)
                        {
                            // For example, a Weak owning claim passes with Any or Weak selected,
                            // but fails with Strong.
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
            // This is reached when a lookup fails or the faction has no claim strength on the
            // system.
            return false;
        }

        public override string GetDescriptionScript()
        {
            // The selected strength does not appear in this text.
            return "a claimant on " + this.OtherLink.GetDescriptionScript();
        }
    }
}
