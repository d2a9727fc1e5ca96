/*
 * Filter that passes a character whose Love component points at the linked character. Three
 * optional narrowings are applied in order: whether the loved character knows, whether the player
 * character is aware, and the love interest's secrecy state. Every check reads the same Love
 * object, so no domain lookup is needed.
 */
using System;
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;
using Telmetra.StarDynasties.Engine.RomanceSys;

namespace Telmetra.StarDynasties.Engine.Simulation.RomanceSys.Creator.Filters
{
    // ReSharper disable once InconsistentNaming
    internal class IsInLoveWithFilter : FilterOnRelationship<Character, Character>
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

        /// <summary>
        /// Awareness here belongs to the loved character, whereas the Visibility option asks about
        /// the player character.
        /// </summary>
        private StoryBoolNode KnowsTheyAreLoveInterest;
        private StoryEnumSelectionNode<VisibilityStateEnum> VisibilityState;
        private StoryEnumSelectionNode<SecretStateEnum> SecretState;

        public IsInLoveWithFilter() : base()
        {
            this.HelpInfo = "Is this character in love with the other character?";
            this.AddFixedChild(this.KnowsTheyAreLoveInterest = new StoryBoolNode("Knows They Are", "If set, only matches if the other character knows they are the love interest", false));
            this.AddFixedChild(this.VisibilityState = new StoryEnumSelectionNode<VisibilityStateEnum>("Visibility", null));
            this.AddFixedChild(this.SecretState = new StoryEnumSelectionNode<SecretStateEnum>("Love Interest Secrecy", null));
        }

        public override bool PassesFilter(Character character)
        {
            // An empty link returns false, so there is no match-anyone mode.
            if (this.OtherLink.Get() is Character targetLoveInterest)
            {
                // Knows They Are asks the Love object whether the target itself is aware; when
                // unchecked, that call is skipped.
                if (character.Get<Love>() is Love love && love.LovedCharacter == targetLoveInterest && (!this.KnowsTheyAreLoveInterest.IsChecked || love.IsAwareOfLoveInterest(targetLoveInterest)))
                {
                    switch(this.VisibilityState.GetSelectedItem())
                    {
                        case VisibilityStateEnum.Any: break;
                        // UnknownToPlayer and VisibleToPlayer ask the same Love object about the
                        // player character and act on opposite answers.
                        case VisibilityStateEnum.UnknownToPlayer:
                            if (love.IsAwareOfLoveInterest(this.Game.PlayerCharacter))
                                return false;
                            break;
                        case VisibilityStateEnum.VisibleToPlayer:
                            if (!love.IsAwareOfLoveInterest(this.Game.PlayerCharacter))
                                return false;
                            break;
                    }
                    // Secret and Revealed test two separate flags, IsLoveInterestSecret and
                    // IsLoveInterestRevealed, not one flag and its negation. A Love with neither
                    // flag set fails both and passes only Any.
                    switch (this.SecretState.GetSelectedItem())
                    {
                        case SecretStateEnum.Any: break;
                        case SecretStateEnum.Secret:
                            if (!love.IsLoveInterestSecret)
                                return false;
                            break;
                        case SecretStateEnum.Revealed:
                            if (!love.IsLoveInterestRevealed)
                                return false;
                            break;
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The link is described unconditionally, with no fallback text for an empty link.
        /// </summary>
        public override String GetDescriptionScript() { return "in love with " + this.OtherLink.GetDescriptionScript(); }
    }
}
