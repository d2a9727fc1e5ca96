/*
 * Story effect that ends the romance between a linked character and the player character through
 * RomanceDom.EndRomance, with replacement events turned off. It acts only when the link resolves
 * and that character has a romance with the player.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.Creator.Story.Effects;
using Telmetra.StarDynasties.Engine.RomanceSys;

namespace Telmetra.StarDynasties.Engine.Simulation.RomanceSys.Creator.Effects
{
    class DoPlayerPartnerEndsIllicitRomanceEffectsEffect : StoryNodeEffect
    {
        Link<Character> EndingCharacterLink;

        public DoPlayerPartnerEndsIllicitRomanceEffectsEffect()
        {
            HelpInfo = "This carries out the actual effects of a character ending an illicit \r\nrelationship with the player. It is intended to be called only from within a \r\nStory Event Replacing 'Player Partner Ends Illicit Romance' Internal Event.";
            AddFixedChild(EndingCharacterLink = new Link<Character>("Ending Character", false));
        }

        public override void Do(EventUpdate update, Decision decision)
        {
            var character = EndingCharacterLink.Get();
            if (character != null)
            {
                // The CharacterRomance component is used without a null check, so the linked
                // character must have one; a null romance means the pair have no relationship and
                // nothing happens.
                var romance = character.Get<CharacterRomance>().GetRomanceWith(Game.PlayerCharacter);
                if (romance != null)
                {
                    // Without replacement events the standard ending runs, not another story.
                    Game.Domains.Get<RomanceDom>().EndRomance(character, Game.PlayerCharacter, character, true, false);
                }
            }
        }

        public override string GetDescriptionScript()
        {
            // Describes the effect using only the ending character link.
            return Parameters.Format("Prediction.Effect.DoPlayerPartnerEndsIllicitRomanceEffects", "EndingCharacter", EndingCharacterLink.GetDescriptionScript());
        }
    }
}
