/*
 * Story effect that weakens or removes a character's leading claim on a faction. The constructor
 * registers the claiming character, the claimed faction and a Remove/Weaken selector as fixed
 * children. Do looks up the existing claim through the character's CharacterClaims component and
 * lowers it in place with Claim.Weaken, one or two times depending on the selection. Nothing
 * happens when a link resolves to null, the component is missing or no leading claim exists.
 */
using Telmetra.StarDynasties.Engine.Claims;
using Telmetra.StarDynasties.Engine.Creator;
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.Creator.Story.Effects;

namespace Telmetra.StarDynasties.Engine.Simulation.Claims.Creator.Effects
{
    internal class RemoveClaimLeadingEffect : StoryNodeEffect
    {
        /// <summary>
        /// Weaken requests one call to Claim.Weaken. Remove requests a second call whenever the
        /// first leaves the strength above None.
        /// </summary>
        private enum RemoveClaimStrength { Remove, Weaken }

        private Link<Character> CharacterLink;
        private Link<Faction> FactionLink;
        private StoryEnumSelectionNode<RemoveClaimStrength> ClaimChange;

        public RemoveClaimLeadingEffect()
        {
            this.AddFixedChild(this.CharacterLink = new Link<Character>("Claiming Character"));
            this.AddFixedChild(this.FactionLink = new Link<Faction>("Claimed Faction"));
            this.AddFixedChild(this.ClaimChange = new StoryEnumSelectionNode<RemoveClaimStrength>("Claim"));
        }

        public override void Do(EventUpdate update, Decision decision)
        {
            Character character = this.CharacterLink.Get();
            if (character != null)
            {
                Faction faction = this.FactionLink.Get();
                if (faction != null)
                {
                    Simulation.Claims.Components.CharacterClaims characterClaims = character.Get<Simulation.Claims.Components.CharacterClaims>();
                    if (characterClaims != null)
                    {
                        // Only an existing claim is changed. A null result means there is nothing
                        // to weaken, so the effect ends here.
                        Claim remove = characterClaims.GetLeadingClaim(faction);
                        if (remove != null)
                        {
                            // The first Weaken happens for both selections. A second follows only
                            // for Remove, and only if Strength is still not None. For example, if
                            // one call takes a Strong claim to Weak, Remove calls again. If the
                            // first call already reaches None, there is no second call.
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
            // The wording is chosen from the same selector that Do reads: "loses their" for Remove
            // and "weakens their" for Weaken.
            return this.CharacterLink.GetDescriptionScript() + (this.ClaimChange.GetSelectedItem() == RemoveClaimStrength.Remove ? " loses their" : " weakens their") + " claim on " + this.FactionLink.GetDescriptionScript();
        }
    }
}
