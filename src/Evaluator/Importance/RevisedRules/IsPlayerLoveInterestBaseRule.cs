/*
 * Importance rule for the player's loved character and the player's romantic partners. A character
 * who is both gets Highest, and one who is either alone gets High. AppendReason picks a separate
 * text for each of these three cases.
 */
using Telmetra.StarDynasties.Engine.RomanceSys;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Evaluator.Importance.RevisedRules
{
    internal class IsPlayerLoveInterestBaseRule : IImportanceBase
    {
        private readonly Game Game;
        private readonly RomanceDom RomanceDom;
        public IsPlayerLoveInterestBaseRule(Game game)
        {
            Game = game;
            RomanceDom = Game.Domains.Get<RomanceDom>();
        }

        public bool IsApplicable(Character character)
        {
            var playerLove = Game.PlayerCharacter.Get<Love>();
            // && binds tighter than ||, so this reads as "loved by the player" or "romantic
            // partners". A player without a Love component can still match through the partnership
            // test.
            return playerLove != null && playerLove.LovedCharacter == character || RomanceDom.AreRomanticPartners(Game.PlayerCharacter, character);
        }

        public ImportanceLevel GetImportance(Character character)
        {
            var playerLove = Game.PlayerCharacter.Get<Love>();
            // Both conditions are needed here, whereas IsApplicable needs only one.
            return playerLove != null && playerLove.LovedCharacter == character 
                    && RomanceDom.AreRomanticPartners(Game.PlayerCharacter, character)
                        ? ImportanceLevel.Highest
                        : ImportanceLevel.High;
        }

        public void AppendReason(LazyText text, Character character)
        {
            var playerLove = Game.PlayerCharacter.Get<Love>();
            if (playerLove != null && playerLove.LovedCharacter == character)
            {
                if (RomanceDom.AreRomanticPartners(Game.PlayerCharacter, character))
                {
                    text.Append(Parameters.GetString("ImportanceRule.IsPlayerLoveInterest.LoverFulfilled"));
                }
                else
                {
                    text.Append(Parameters.GetString("ImportanceRule.IsPlayerLoveInterest.LoveInterest"));
                }
            }
            else if (RomanceDom.AreRomanticPartners(Game.PlayerCharacter, character))
            {
                text.Append(Parameters.GetString("ImportanceRule.IsPlayerLoveInterest.Affair"));
            }
        }
    }
}
