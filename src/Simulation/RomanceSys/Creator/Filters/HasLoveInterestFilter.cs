/*
 * Filter that passes a character whose Love component names someone. The match can be narrowed to
 * one linked target, and to love interests the player character is aware of.
 */
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;
using Telmetra.StarDynasties.Engine.RomanceSys;
using System;

namespace Telmetra.StarDynasties.Engine.Simulation.RomanceSys.Creator.Filters
{
    internal class HasLoveInterestFilter : FilterOnRelationship<Character, Character>
    {
        private StoryBoolNode IsVisible;

        public HasLoveInterestFilter() : base(null, null, "Love Interest", true)
        {
            this.HelpInfo = "Returns true if this character has a specific love interest, or ANY love interest,\r\nif Love Interest is left blank";
            this.AddFixedChild(this.IsVisible = new StoryBoolNode("Visible", "If set, returns true only if the player is aware of the love interest", false));
        }

        public override bool PassesFilter(Character character)
        {
            if (character.Get<Love>() is Love characterLove && characterLove.LovedCharacter != null)
            {
                Character targetLoveInterest = this.OtherLink.Get();
                // A blank link (null target) accepts any loved character; otherwise the loved
                // character must be exactly the target. With Visible unchecked, the awareness
                // query is never made.
                if (targetLoveInterest == null || characterLove.LovedCharacter == targetLoveInterest)
                    return !this.IsVisible.IsChecked || characterLove.IsAwareOfLoveInterest(this.Game.PlayerCharacter);
            }
            return false;
        }

        public override String GetDescriptionScript()
        {
            // Example: Visible checked and no target gives "visibly in love"; unchecked with a
            // target gives "in love " followed by the target's description.
            return (this.IsVisible.IsChecked ? "visibly " : "") + "in love" + (this.OtherLink.HasValue ? " " + this.OtherLink.GetDescriptionScript() : "");
        }
    }
}
