/*
 * Story effect that ends the romance between two linked characters through RomanceDom.EndRomance.
 * The ending character is also passed as the one who ends it. A checkbox decides whether
 * replacement events may be shown. RomanceDom is cached in OnRefsUpdated after the base refresh
 * and is null without a Game. Do passes both link results straight to EndRomance.
 */
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.Creator.Story.Effects;
using Telmetra.StarDynasties.Engine.RomanceSys;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.RomanceSys.Creator.Effects
{
    class DoEndIllicitRelationshipEffect : StoryNodeEffect
    {
        private RomanceDom RomanceDom;

        Link<Character> EndingCharacterLink;
        Link<Character> OtherCharacterLink;
        StoryBoolNode AllowReplacementEvents;

        public DoEndIllicitRelationshipEffect()
            : base(null, "Ends the illicit relationship between two characters")
        {
            AddFixedChild(EndingCharacterLink = new Link<Character>("Ending Character", false));
            AddFixedChild(OtherCharacterLink = new Link<Character>("Other Character", false));
            // Unticked by default, so the standard event is used unless the author opts in.
            AddFixedChild(AllowReplacementEvents = new StoryBoolNode("Allow Replacement Events", "If set, and the player character is the other character, the game will show a\r\nreplacement event for the end of the relationship (which may have a theme that \r\nconflicts with the event you are writing). If unticked, the game will show the \r\nstandard unthemed event.", false));
        }

        protected override void OnRefsUpdated()
        {
            // The base refresh runs first so the base class can update its own references before
            // RomanceDom is read from Game.
            base.OnRefsUpdated();
            // Null when there is no Game; Do then depends on refs having been updated with a game.
            RomanceDom = Game == null ? null : Game.Domains.Get<RomanceDom>();
        }

        public override void Do(EventUpdate update, Decision decision)
        {
            Character endingCharacter = EndingCharacterLink.Get();
            Character otherCharacter = OtherCharacterLink.Get();
            
            // endingCharacter appears twice: as one partner and again as the character who ends
            // the relationship.
            RomanceDom.EndRomance(endingCharacter, otherCharacter, endingCharacter, true, AllowReplacementEvents.IsChecked);
        }

        public override string GetDescriptionScript()
        {
            // Both links feed the description even if unset; they are formatted by their own
            // GetDescriptionScript.
            return Parameters.Format("Prediction.Effect.DoEndIllicitRelationship", "EndingCharacter", EndingCharacterLink.GetDescriptionScript(), "OtherCharacter", OtherCharacterLink.GetDescriptionScript());
        }
    }
}
