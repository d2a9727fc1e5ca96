/*
 * Filter that runs the in-love check in reverse: it passes the evaluated character when the linked
 * character's Love component points at it. The loving character's Love object answers every
 * question: whether the evaluated character knows, whether the player character is aware, and the
 * love interest's secrecy flags.
 */
using System;
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;
using Telmetra.StarDynasties.Engine.RomanceSys;

namespace Telmetra.StarDynasties.Engine.Simulation.RomanceSys.Creator.Filters
{
    // ReSharper disable once InconsistentNaming
    internal class IsLoveInterestOfFilter : FilterOnRelationship<Character, Character>
    {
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

        private StoryBoolNode KnowsTheyAreLoveInterest;
        private StoryEnumSelectionNode<VisibilityStateEnum> VisibilityState;
        private StoryEnumSelectionNode<SecretStateEnum> SecretState;

        public IsLoveInterestOfFilter() : base()
        {
            this.HelpInfo = "Is this character the love interest of the other character?";
            this.AddFixedChild(this.KnowsTheyAreLoveInterest = new StoryBoolNode("Knows They Are", "If set, only matches if the character knows they are the love interest", false));
            this.AddFixedChild(this.VisibilityState = new StoryEnumSelectionNode<VisibilityStateEnum>("Visibility", null));
            this.AddFixedChild(this.SecretState = new StoryEnumSelectionNode<SecretStateEnum>("Love Interest Secrecy", null));
        }

        public override bool PassesFilter(Character obj)
        {
            // The linked character is the one in love, so an empty link returns false.
            if (this.OtherLink.Get() is Character lovingCharacter)
            {
                // Love is fetched from the linked character, not from obj; a linked character
                // without a Love component fails the null test below.
                Love lovingCharacterLove = lovingCharacter.Get<Love>();
                // Knows They Are asks whether obj, the loved one, is aware of being loved; when
                // unchecked, the call is skipped.
                if (lovingCharacterLove != null && lovingCharacterLove.LovedCharacter == obj && (!this.KnowsTheyAreLoveInterest.IsChecked || lovingCharacterLove.IsAwareOfLoveInterest(obj)))
                {
                    switch(this.VisibilityState.GetSelectedItem())
                    {
                        case VisibilityStateEnum.Any: break;
                        // Player awareness is judged on the loving character's Love object, so
                        // UnknownToPlayer rejects the match when the player character knows of
                        // this love.
                        case VisibilityStateEnum.UnknownToPlayer:
                            if (lovingCharacterLove.IsAwareOfLoveInterest(this.Game.PlayerCharacter))
                                return false;
                            break;
                        case VisibilityStateEnum.VisibleToPlayer:
                            if (!lovingCharacterLove.IsAwareOfLoveInterest(this.Game.PlayerCharacter))
                                return false;
                            break;
                    }
                    // Secret and Revealed each require their own flag to be set. A Love with
                    // neither flag set fails both and passes only Any.
                    switch (this.SecretState.GetSelectedItem())
                    {
                        case SecretStateEnum.Any: break;
                        case SecretStateEnum.Secret:
                            if (!lovingCharacterLove.IsLoveInterestSecret)
                                return false;
                            break;
                        case SecretStateEnum.Revealed:
                            if (!lovingCharacterLove.IsLoveInterestRevealed)
                                return false;
                            break;
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The link's description is appended unconditionally, with no fallback for an empty link.
        /// </summary>
        public override String GetDescriptionScript() { return "the love interest of " + this.OtherLink.GetDescriptionScript(); }
    }
}
