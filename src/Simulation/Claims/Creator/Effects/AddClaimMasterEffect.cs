/*
 * Story effect that gives one faction a master claim on another faction at a Weak or Strong
 * strength. The constructor registers the claiming faction link, the claimed faction link and a
 * strength selector as fixed children. Do resolves both factions and adds the claim through the
 * claiming faction's FactionClaims component. The component is read from the claiming side, not
 * from the claimed faction. A null link or a missing component makes Do return with no effect.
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
    internal class AddClaimMasterEffect : StoryNodeEffect
    {
        [Obfuscation(Exclude = true)]
        private enum AddClaimStrength { Weak, Strong }

        private Link<Faction> MasterFactionLink;
        private Link<Faction> VassalFactionLink;
        private StoryEnumSelectionNode<AddClaimStrength> Claim;

        public AddClaimMasterEffect()
        {
            this.AddFixedChild(this.MasterFactionLink = new Link<Faction>("Claiming Faction"));
            this.AddFixedChild(this.VassalFactionLink = new Link<Faction>("Claimed Faction"));
            this.AddFixedChild(this.Claim = new StoryEnumSelectionNode<AddClaimStrength>("Claim"));
        }

        public override void Do(EventUpdate update, Decision decision)
        {
            Faction masterFaction = this.MasterFactionLink.Get();
            if (masterFaction != null)
            {
                Faction vassalFaction = this.VassalFactionLink.Get();
                if (vassalFaction != null)
                {
                    FactionClaims factionClaims = masterFaction.Get<FactionClaims>();
                    if (factionClaims != null)
                    {
                        // Weak maps to ClaimStrength.Weak and any other selection maps to Strong,
                        // so this effect never passes None to AddMasterClaim.
                        factionClaims.AddMasterClaim(vassalFaction, this.Claim.GetSelectedItem() == AddClaimStrength.Weak ? ClaimStrength.Weak : ClaimStrength.Strong);
                    }
                }
            }
        }

        public override string GetDescriptionScript()
        {
            // Produces text such as "A gets a Weak claim on B", using the selector's enum name
            // directly.
            return this.MasterFactionLink.GetDescriptionScript() + " gets a " + this.Claim.GetSelectedItem().ToString() + " claim on " + this.VassalFactionLink.GetDescriptionScript();
        }
    }
}
