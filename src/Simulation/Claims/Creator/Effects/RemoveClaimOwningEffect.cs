/*
 * Story effect that weakens or removes a faction's owning claim on a star system. The constructor
 * registers the claiming faction, the claimed system and a Remove/Weaken selector as fixed
 * children. Do locates the existing claim through the faction's FactionClaims component and lowers
 * it with Claim.Weaken, once or twice. Nothing happens if either link resolves to null, the
 * component is missing or the faction has no owning claim on that system.
 */
using Telmetra.StarDynasties.Engine.Claims;
using Telmetra.StarDynasties.Engine.Creator;
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.Creator.Story.Effects;

namespace Telmetra.StarDynasties.Engine.Simulation.Claims.Creator.Effects
{
    internal class RemoveClaimOwningEffect : StoryNodeEffect
    {
        /// <summary>
        /// Weaken asks for one call to Claim.Weaken. Remove asks for a second call if the first
        /// leaves strength above None.
        /// </summary>
        private enum RemoveClaimStrength { Remove, Weaken }

        private Link<Faction> FactionLink;
        private Link<StarSystem> StarSystemLink;
        private StoryEnumSelectionNode<RemoveClaimStrength> ClaimChange;

        public RemoveClaimOwningEffect()
        {
            this.AddFixedChild(this.FactionLink = new Link<Faction>("Claiming Faction"));
            this.AddFixedChild(this.StarSystemLink = new Link<StarSystem>("Claimed System"));
            this.AddFixedChild(this.ClaimChange = new StoryEnumSelectionNode<RemoveClaimStrength>("Claim"));
        }

        public override void Do(EventUpdate update, Decision decision)
        {
            Faction faction = this.FactionLink.Get();
            if (faction != null)
            {
                StarSystem starSystem = this.StarSystemLink.Get();
                if (starSystem != null)
                {
                    Simulation.Claims.Components.FactionClaims factionClaims = faction.Get<Simulation.Claims.Components.FactionClaims>();
                    if (factionClaims != null)
                    {
                        // Only an existing owning claim is changed. A null result ends the effect
                        // with no change.
                        Claim remove = factionClaims.GetOwningClaim(starSystem);
                        if (remove != null)
                        {
                            // The first Weaken runs for both choices. The second runs only for
                            // Remove, and only while Strength is not None. For example, if one
                            // call leaves a Strong claim at Weak, Remove weakens it again, but a
                            // claim already at None gets no second call.
                            remove.Weaken();
                            if (remove.Strength != ClaimStrength.None && this.ClaimChange.GetSelectedItem() == RemoveClaimStrength.Remove)
                                remove.Weaken();
                        }
                    }
                }
            }
        }

        public override string GetDescriptionScript()
        {
            // Chooses "loses its" or "weakens its" from the same selection that Do uses.
            return this.FactionLink.GetDescriptionScript() + (this.ClaimChange.GetSelectedItem() == RemoveClaimStrength.Remove ? " loses its" : " weakens its") + " claim on " + this.StarSystemLink.GetDescriptionScript();
        }
    }
}
