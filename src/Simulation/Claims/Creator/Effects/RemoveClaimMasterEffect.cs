/*
 * Story effect that weakens or removes the master claim one faction holds on another. The
 * constructor registers the claiming faction, the claimed faction and a Remove/Weaken selector as
 * fixed children. Do fetches the claim from the claiming faction's FactionClaims component with
 * GetMasterAsMasterClaim and lowers it in place by calling Claim.Weaken once or twice. A null
 * faction link, a missing component or an absent claim leaves everything unchanged.
 */
using Telmetra.StarDynasties.Engine.Claims;
using Telmetra.StarDynasties.Engine.Creator;
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.Creator.Story.Effects;

namespace Telmetra.StarDynasties.Engine.Simulation.Claims.Creator.Effects
{
    internal class RemoveClaimMasterEffect : StoryNodeEffect
    {
        /// <summary>
        /// Weaken means one call to Claim.Weaken. Remove adds a second call when the first leaves
        /// some strength.
        /// </summary>
        private enum RemoveClaimStrength { Remove, Weaken }

        private Link<Faction> MasterFactionLink;
        private Link<Faction> VassalFactionLink;
        private StoryEnumSelectionNode<RemoveClaimStrength> ClaimChange;

        public RemoveClaimMasterEffect()
        {
            this.AddFixedChild(this.MasterFactionLink = new Link<Faction>("Claiming Faction"));
            this.AddFixedChild(this.VassalFactionLink = new Link<Faction>("Claimed Faction"));
            this.AddFixedChild(this.ClaimChange = new StoryEnumSelectionNode<RemoveClaimStrength>("Claim"));
        }

        public override void Do(EventUpdate update, Decision decision)
        {
            Faction masterFaction = this.MasterFactionLink.Get();
            if (masterFaction != null)
            {
                Faction vassalFaction = this.VassalFactionLink.Get();
                if (vassalFaction != null)
                {
                    Simulation.Claims.Components.FactionClaims factionClaims = masterFaction.Get<Simulation.Claims.Components.FactionClaims>();
                    if (factionClaims != null)
                    {
                        // The claim is read from the claiming faction's component. A null result
                        // means no such claim exists, and nothing further happens.
                        Claim remove = factionClaims.GetMasterAsMasterClaim(vassalFaction);
                        if (remove != null)
                        {
                            // Both selections weaken once. Remove then weakens again, but only if
                            // Strength is not yet None. So if the first call takes Strong to Weak,
                            // Remove makes a second call, while a claim that has already reached
                            // None is left alone.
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
            // Picks "loses its" or "weakens its" from the selector that also drives Do.
            return this.MasterFactionLink.GetDescriptionScript() + (this.ClaimChange.GetSelectedItem() == RemoveClaimStrength.Remove ? " loses its" : " weakens its") + " claim on " + this.VassalFactionLink.GetDescriptionScript();
        }
    }
}
