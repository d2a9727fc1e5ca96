/*
 * Story effect that gives a character a ruling claim on a star system at a chosen strength. The
 * constructor adds three fixed children: the claiming character link, the claimed system link and
 * a Weak/Strong selector. Do resolves the character and the system, then adds the claim through
 * the character's CharacterClaims component. If either link resolves to null, or the component is
 * absent, nothing is changed.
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
    internal class AddClaimRulingEffect : StoryNodeEffect
    {
        [Obfuscation(Exclude = true)]
        private enum AddClaimStrength { Weak, Strong }

        private Link<Character> CharacterLink;
        private Link<StarSystem> StarSystemLink;
        private StoryEnumSelectionNode<AddClaimStrength> Claim;

        public AddClaimRulingEffect()
        {
            this.AddFixedChild(this.CharacterLink = new Link<Character>("Claiming Character"));
            this.AddFixedChild(this.StarSystemLink = new Link<StarSystem>("Claimed System"));
            this.AddFixedChild(this.Claim = new StoryEnumSelectionNode<AddClaimStrength>("Claim"));
        }

        public override void Do(EventUpdate update, Decision decision)
        {
            Character character = this.CharacterLink.Get();
            if (character != null)
            {
                StarSystem starSystem = this.StarSystemLink.Get();
                if (starSystem != null)
                {
                    CharacterClaims characterClaims = character.Get<CharacterClaims>();
                    if (characterClaims != null)
                    {
                        // Weak maps to ClaimStrength.Weak and every other selection maps to
                        // Strong, so AddRulingClaim is never given None by this effect.
                        characterClaims.AddRulingClaim(starSystem, this.Claim.GetSelectedItem() == AddClaimStrength.Weak ? ClaimStrength.Weak : ClaimStrength.Strong);
                    }
                }
            }
        }

        public override string GetDescriptionScript()
        {
            // Produces text such as "C gets a Weak claim on S", using the selector's enum member
            // name as written.
            return this.CharacterLink.GetDescriptionScript() + " gets a " + this.Claim.GetSelectedItem().ToString() + " claim on " + this.StarSystemLink.GetDescriptionScript();
        }
    }
}
