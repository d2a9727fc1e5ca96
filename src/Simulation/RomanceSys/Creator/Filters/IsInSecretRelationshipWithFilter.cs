/*
 * Filter that passes a character in a romantic partnership with a linked target, or with anyone
 * when no target is linked. The match is then narrowed by whether the player character can see the
 * relationship and by whether it is revealed. Marriage plays no part; only the romance domain is
 * consulted, fetched in OnRefsUpdated and read through the RomanceDom field. The targeted branch
 * uses pairwise domain queries and the untargeted branch their per-character forms, with identical
 * option logic in both.
 */
using System;
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;

namespace Telmetra.StarDynasties.Engine.Simulation.RomanceSys.Creator.Filters
{
    internal class IsInSecretRelationshipWithFilter : FilterOnRelationship<Character, Character>
    {
        private const string _HelpInfo = "Is this character in a secret intimate relationship with the target character?\r\nIf no target character is specified, returns true if this character is in a secret \r\nintimate relationship with ANY character";
        
        [System.Reflection.Obfuscation(Exclude = true)]
        private enum VisibilityStateEnum
        {
            Any,
            UnknownToPlayer,
            VisibleToPlayer
        }

        [System.Reflection.Obfuscation(Exclude = true)]
        private enum SecretStateEnum
        {
            Any,
            Secret,
            Revealed
        }

        private Telmetra.StarDynasties.Engine.RomanceSys.RomanceDom RomanceDom;

        /// <summary>
        /// Editor-set options whose selections are read on every PassesFilter call rather than
        /// cached.
        /// </summary>
        private StoryEnumSelectionNode<VisibilityStateEnum> VisibilityState;
        private StoryEnumSelectionNode<SecretStateEnum> SecrecyState;

        public IsInSecretRelationshipWithFilter()
            : base(null, "Is this character in a secret intimate relationship with the target character?\r\nIf no target character is specified, returns true if this character is in a secret \r\nintimate relationship with ANY character", "Target Character", false)
        {
            this.AddFixedChild(this.VisibilityState = new StoryEnumSelectionNode<VisibilityStateEnum>("Visibility", null));
            this.AddFixedChild(this.SecrecyState = new StoryEnumSelectionNode<SecretStateEnum>("Secret State", null));
        }

        protected override void OnRefsUpdated()
        {
            base.OnRefsUpdated();
            this.RomanceDom = this.Game == null ? null : this.Game.Domains.Get<Telmetra.StarDynasties.Engine.RomanceSys.RomanceDom>();
        }

        public override bool PassesFilter(Character character)
        {
            Character targetCharacter = this.OtherLink.Get();
            if (targetCharacter != null)
            {
                // Partnership is the only gate; if it fails, the method falls through to the final
                // false.
                if (this.RomanceDom.AreRomanticPartners(character, targetCharacter))
                {
                    switch (this.VisibilityState.GetSelectedItem())
                    {
                        case VisibilityStateEnum.Any: break;
                        case VisibilityStateEnum.UnknownToPlayer:
                            if (this.RomanceDom.AreInVisibleRomanticRelationship(this.Game.PlayerCharacter, character, targetCharacter)) return false;
                            break;
                        // The default branch covers VisibleToPlayer: the player character must be
                        // able to see the relationship between the two.
                        default:
                            if (!this.RomanceDom.AreInVisibleRomanticRelationship(this.Game.PlayerCharacter, character, targetCharacter)) return false;
                            break;
                    }
                    // Any has no case here. With Secret State left at Any, a revealed relationship
                    // still passes; for example, a publicly known partnership with Visibility set
                    // to Any returns true.
                    switch (this.SecrecyState.GetSelectedItem())
                    {
                        case SecretStateEnum.Secret:
                            if (this.RomanceDom.AreInRevealedRomanticRelationship(character, targetCharacter)) return false;
                            break;
                        case SecretStateEnum.Revealed:
                            if (!this.RomanceDom.AreInRevealedRomanticRelationship(character, targetCharacter)) return false;
                            break;
                    }
                    return true;
                }
            }
            else
            {
                // With no target, any romantic relationship at all counts, and the same two
                // options are then applied through per-character queries.
                if (this.RomanceDom.IsInRomanticRelationship(character))
                {
                    switch (this.VisibilityState.GetSelectedItem())
                    {
                        case VisibilityStateEnum.Any: break;
                        case VisibilityStateEnum.UnknownToPlayer:
                            // Example: with Visibility set to UnknownToPlayer, a character whose
                            // relationship the player can see is rejected here even if Secret
                            // State matches.
                            if (this.RomanceDom.IsInVisibleRomanticRelationship(this.Game.PlayerCharacter, character)) return false;
                            break;
                        default:
                            if (!this.RomanceDom.IsInVisibleRomanticRelationship(this.Game.PlayerCharacter, character)) return false;
                            break;
                    }
                    switch (this.SecrecyState.GetSelectedItem())
                    {
                        case SecretStateEnum.Secret:
                            if (this.RomanceDom.IsInRevealedRomanticRelationship(character)) return false;
                            break;
                        case SecretStateEnum.Revealed:
                            if (!this.RomanceDom.IsInRevealedRomanticRelationship(character)) return false;
                            break;
                    }
                    return true;
                }
            }
            // Reached when the partnership check fails in either branch.
            return false;
        }
        
        /// <summary>
        /// An empty link gives "in a secret intimate relationship with anyone".
        /// </summary>
        public override String GetDescriptionScript() { return "in a secret intimate relationship with " + (this.OtherLink.HasValue ? this.OtherLink.GetDescriptionScript() : "anyone"); }
    }
}
