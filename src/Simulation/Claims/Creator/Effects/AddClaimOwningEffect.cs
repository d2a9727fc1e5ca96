/*
 * Story effect that gives a faction an owning claim on a star system at a chosen strength. The
 * constructor registers the claiming faction link, the claimed system link and a Weak/Strong
 * selector as fixed children. Do resolves both links and records the claim through the faction's
 * FactionClaims component. It stops silently if the faction or system resolves to null, or if the
 * faction has no FactionClaims component.
 */
using Telmetra.StarDynasties.Engine.Claims;
using Telmetra.StarDynasties.Engine.Creator;
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.Creator.Story.Effects;
using Telmetra.StarDynasties.Engine.Simulation.Claims.Components;
using System.Reflection;

namespace Telmetra.StarDynasties.Engine.Simulation.Claims.Creator.Effects
{
    internal class AddClaimOwningEffect : StoryNodeEffect
    {
        [Obfuscation(Exclude = true)]
        private enum AddClaimStrength { Weak, Strong }

        private Link<Faction> FactionLink;
        private Link<StarSystem> StarSystemLink;
        private StoryEnumSelectionNode<AddClaimStrength> Claim;

        public AddClaimOwningEffect()
        {
            this.AddFixedChild(this.FactionLink = new Link<Faction>("Claiming Faction"));
            this.AddFixedChild(this.StarSystemLink = new Link<StarSystem>("Claimed System"));
            this.AddFixedChild(this.Claim = new StoryEnumSelectionNode<AddClaimStrength>("Claim"));
        }

        public override void Do(EventUpdate update, Decision decision)
        {
            Faction faction = this.FactionLink.Get();
            if (faction != null)
            {
                StarSystem starSystem = this.StarSystemLink.Get();
                if (starSystem != null)
                {
                    FactionClaims factionClaims = faction.Get<FactionClaims>();
                    if (factionClaims != null)
                    {
                        // The selector is mapped by equality with Weak: Weak becomes
                        // ClaimStrength.Weak and anything else becomes Strong, so None is never
                        // requested.
                        factionClaims.AddOwningClaim(starSystem, this.Claim.GetSelectedItem() == AddClaimStrength.Weak ? ClaimStrength.Weak : ClaimStrength.Strong);
                    }
                }
            }
        }

        public override string GetDescriptionScript()
        {
            // Yields text like "F gets a Strong claim on S", with the enum name inserted
            // unchanged.
            return this.FactionLink.GetDescriptionScript() + " gets a " + this.Claim.GetSelectedItem().ToString() + " claim on " + this.StarSystemLink.GetDescriptionScript();
        }
    }
}
