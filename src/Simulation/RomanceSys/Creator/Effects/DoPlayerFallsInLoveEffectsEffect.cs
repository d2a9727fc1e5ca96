/*
 * Story effect that makes the player character fall in love with a linked target through the
 * player's Love component. It does nothing if the target link is empty, there is no player
 * character, or the player lacks a Love component.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.Creator.Story.Effects;
using Telmetra.StarDynasties.Engine.RomanceSys;

namespace Telmetra.StarDynasties.Engine.Simulation.RomanceSys.Creator.Effects
{
    class DoPlayerFallsInLoveEffectsEffect : StoryNodeEffect
    {
        Link<Character> TargetCharacterLink;

        public DoPlayerFallsInLoveEffectsEffect()
        {
            HelpInfo = "This carries out the actual effects of the player falling in love with the\r\ntarget character. It is intended to be called only from within a Story Event \r\nReplacing 'Player Falls In Love' Internal Event.";
            AddFixedChild(TargetCharacterLink = new Link<Character>("Target Character", false));
        }

        public override void Do(EventUpdate update, Decision decision)
        {
            var otherCharacter = TargetCharacterLink.Get();
            // Both the target and the player character must exist, so the effect is skipped
            // outside a game with a player.
            if (otherCharacter != null && Game.PlayerCharacter != null)
            {
                // The Love component is optional on the player; without it nothing happens.
                var love = Game.PlayerCharacter.Get<Love>();
                if (love != null)
                {
                    // No story is triggered, so the falling in love is not told a second time.
                    love.FallInLove(otherCharacter, false);
                }
            }
        }

        public override string GetDescriptionScript()
        {
            // Describes the effect using only the target link.
            return Parameters.Format("Prediction.Effect.DoPlayerFallsInLoveEffects", "Target", TargetCharacterLink.GetDescriptionScript());
        }
    }
}
