/*
 * Story effect that gives a character a leading claim on a faction at a strength chosen in the
 * editor. The constructor registers the claiming character link, the claimed faction link and a
 * Weak/Strong selector as fixed children. Do resolves both links when the effect runs and writes
 * the claim through the character's CharacterClaims component. If either link resolves to null, or
 * the character has no such component, Do returns without changing anything.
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
    internal class AddClaimLeadingEffect : StoryNodeEffect
    {
        [Obfuscation(Exclude = true)]
        private enum AddClaimStrength { Weak, Strong }

        private Link<Character> CharacterLink;
        private Link<Faction> FactionLink;
        private StoryEnumSelectionNode<AddClaimStrength> Claim;

        public AddClaimLeadingEffect()
        {
            this.AddFixedChild(this.CharacterLink = new Link<Character>("Claiming Character"));
            this.AddFixedChild(this.FactionLink = new Link<Faction>("Claimed Faction"));
            this.AddFixedChild(this.Claim = new StoryEnumSelectionNode<AddClaimStrength>("Claim"));
        }

        public override void Do(EventUpdate update, Decision decision)
        {
            Character character = this.CharacterLink.Get();
            if (character != null)
            {
                Faction faction = this.FactionLink.Get();
                if (faction != null)
                {
                    CharacterClaims characterClaims = character.Get<CharacterClaims>();
                    if (characterClaims != null)
                    {
                        // The local enum is converted to the engine's ClaimStrength by comparison:
                        // Weak maps to Weak and any other selection maps to Strong, so None is
                        // never passed.
                        characterClaims.AddLeadingClaim(faction, this.Claim.GetSelectedItem() == AddClaimStrength.Weak ? ClaimStrength.Weak : ClaimStrength.Strong);
                    }
                }
            }
        }

        public override string GetDescriptionScript()
        {
            // Produces text such as "X gets a Strong claim on Y", because the enum member name is
            // inserted as written.
            return this.CharacterLink.GetDescriptionScript() + " gets a " + this.Claim.GetSelectedItem().ToString() + " claim on " + this.FactionLink.GetDescriptionScript();
        }
    }
}
