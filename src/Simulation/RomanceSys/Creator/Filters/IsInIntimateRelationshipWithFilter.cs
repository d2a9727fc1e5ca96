/*
 * Filter that passes a character married to, or a romantic partner of, a target character, or of
 * anyone when no target is linked. Marriage is checked first through the personal domain and wins
 * outright. Only romantic partnerships are then narrowed by the Visibility and Secret State
 * options, which ask the romance domain about the player character's knowledge and whether the
 * relationship is revealed. Both domains are fetched in OnRefsUpdated. The targeted and untargeted
 * branches mirror each other, using pairwise queries and per-character queries respectively.
 */
using System;
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;
using RomanceDom = Telmetra.StarDynasties.Engine.RomanceSys.RomanceDom;

namespace Telmetra.StarDynasties.Engine.Simulation.RomanceSys.Creator.Filters
{
    internal class IsInIntimateRelationshipWithFilter : FilterOnRelationship<Character, Character>
    {
        private const string _HelpInfo = "Is this character in a marriage OR secret intimate relationship with the target\r\ncharacter?  If no target character is specified, returns true if this character is\r\nin a marriage or secret intimate relationship with ANY character";
        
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

        private PersonalDom PersonalDom;
        private RomanceDom RomanceDom;

        private StoryEnumSelectionNode<VisibilityStateEnum> VisibilityState;
        private StoryEnumSelectionNode<SecretStateEnum> SecrecyState;

        public IsInIntimateRelationshipWithFilter()
            : base(null, "Is this character in a marriage OR secret intimate relationship with the target\r\ncharacter?  If no target character is specified, returns true if this character is\r\nin a marriage or secret intimate relationship with ANY character", "Target Character", true)
        {
            // Both option labels say they apply to intimate relationships, not marriage, which
            // matches PassesFilter: a spouse returns true before either option is read.
            this.AddFixedChild(this.VisibilityState = new StoryEnumSelectionNode<VisibilityStateEnum>("Visibility", "If relationship is intimate, not marriage"));
            this.AddFixedChild(this.SecrecyState = new StoryEnumSelectionNode<SecretStateEnum>("Secret State", "If relationship is intimate, not marriage"));
        }

        protected override void OnRefsUpdated()
        {
            base.OnRefsUpdated();
            this.RomanceDom = this.Game == null ? null : this.Game.Domains.Get<RomanceDom>();
            this.PersonalDom = this.Game == null ? null : Game.Domains.Get<PersonalDom>();
        }

        public override bool PassesFilter(Character character)
        {
            Character targetCharacter = this.OtherLink.Get();
            if (targetCharacter != null)
            {
                // The spouse match returns before the options are read. A married pair therefore
                // passes even with Visibility set to UnknownToPlayer and the marriage known to the
                // player.
                if (this.PersonalDom.GetSpouse(character) == targetCharacter) return true;
                if (this.RomanceDom.AreRomanticPartners(character, targetCharacter))
                {
                    // VisibleToPlayer is handled by the default branch, so any selection other
                    // than Any and UnknownToPlayer demands a relationship the player character can
                    // see.
                    switch(this.VisibilityState.GetSelectedItem())
                    {
                        case VisibilityStateEnum.Any: break;
                        case VisibilityStateEnum.UnknownToPlayer:
                            if (this.RomanceDom.AreInVisibleRomanticRelationship(this.Game.PlayerCharacter, character, targetCharacter)) return false;
                            break;
                        default:
                            if (!this.RomanceDom.AreInVisibleRomanticRelationship(this.Game.PlayerCharacter, character, targetCharacter)) return false;
                            break;
                    }
                    // There is no Any case here: Any skips both checks, and the partnership passes
                    // whether it is revealed or not.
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
                // With no target, any marriage passes regardless of the options, mirroring the
                // spouse check above.
                if (this.PersonalDom.IsMarried(character)) return true;
                if (this.RomanceDom.IsInRomanticRelationship(character))
                {
                    switch (this.VisibilityState.GetSelectedItem())
                    {
                        case VisibilityStateEnum.Any: break;
                        case VisibilityStateEnum.UnknownToPlayer:
                            // The untargeted branch applies the same option logic through the
                            // per-character forms of the domain queries.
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
            // Reached when the target is neither spouse nor partner, or, with no target, when the
            // character is neither married nor in a romantic relationship.
            return false;
        }
        
        /// <summary>
        /// An unlinked target reads as "anyone", for example "in an intimate relationship with
        /// anyone".
        /// </summary>
        public override String GetDescriptionScript() { return "in an intimate relationship with " + (this.OtherLink.HasValue ? this.OtherLink.GetDescriptionScript() : "anyone"); }
    }
}
