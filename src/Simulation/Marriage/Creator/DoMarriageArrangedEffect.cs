/*
 * Story effect that marries two characters chosen through links, using the standard marriage path
 * in MarriageEvents. The marriage happens only when both links resolve and
 * MarriageDom.CanBeMarriedToEachOtherIgnoreWar accepts the pair. Two checkboxes decide which
 * side's authority instigates and which spouse is dominant. MarriageDom is cached in OnRefsUpdated
 * and is null without a Game, so Do relies on refs having been updated against a running game
 * first. The description exists only when both links have values.
 */
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.Creator.Story.Effects;
using Telmetra.StarDynasties.Engine.Creator.Story.Property;
using Telmetra.StarDynasties.Engine.Marriage;

namespace Telmetra.StarDynasties.Engine.Simulation.Marriage.Creator
{
    class DoMarriageArrangedEffect : StoryNodeEffect
    {
        Link<Character> FirstSpouseLink;
        Link<Character> SecondSpouseLink;
        StoryBoolNode IsFirstAuthorityInstigating;
        StoryBoolNode IsFirstSpouseDominant;

        MarriageDom MarriageDom;

        protected override void OnRefsUpdated()
        {
            // Caches the domain once per refs update instead of looking it up on every Do.
            MarriageDom = Game == null ? null : Game.Domains.Get<MarriageDom>();
        }

        public DoMarriageArrangedEffect()
        {
            HelpInfo = "A marriage is arranged between the two given characters, applying the standard \r\nmarriage emotions and effects.";

            AddFixedChild(FirstSpouseLink = new Link<Character>("First Spouse", false));
            AddFixedChild(SecondSpouseLink = new Link<Character>("Second Spouse", false));
            // Defaults to ticked, so the first spouse's side is treated as instigating.
            AddFixedChild(IsFirstAuthorityInstigating = new StoryBoolNode("Is Instigated From First Spouse Side", "The marriage authority of the side that instigates the marriage is blamed for\r\nthe marriage", true));
            // Defaults to ticked, so the first spouse is dominant unless the author unticks it.
            AddFixedChild(IsFirstSpouseDominant = new StoryBoolNode("Is First Spouse Dominant", "The married couple will reside in the house of the dominant partner (if this\r\nis possible), and take their last name", true));
        }

        public override void Do(EventUpdate update, Decision decision)
        {
            var firstSpouse = FirstSpouseLink.Get();
            if(firstSpouse != null)
            {
                var secondSpouse = SecondSpouseLink.Get();
                // Checks eligibility while ignoring war; an ineligible pair makes the effect do
                // nothing, with no error.
                if(secondSpouse != null && MarriageDom.CanBeMarriedToEachOtherIgnoreWar(firstSpouse, secondSpouse))
                {
                    // Arguments follow the link order: first spouse, second spouse, then the two
                    // checkbox values.
                    MarriageDom.MarriageEvents.Marriage(firstSpouse, secondSpouse, IsFirstAuthorityInstigating.IsChecked, IsFirstSpouseDominant.IsChecked);
                }
            }
        }

        public override string GetDescriptionScript()
        {
            // HasValue only checks that both links are set, not that they resolve to living
            // characters.
            if(FirstSpouseLink.HasValue && SecondSpouseLink.HasValue)
            {
                return Parameters.Format("Prediction.Effect.DoMarriageArranged", "FirstSpouse", FirstSpouseLink.GetDescriptionScript(), "SecondSpouse", SecondSpouseLink.GetDescriptionScript());
            }

            // Returns null when either link is unset.
            return null;
        }
    }

}
