/*
 * Importance rule for characters kin-related to the player, as decided by KinshipDom.
 * GetImportance goes from the closest tie outward and returns at the first match. A parent or
 * child of the player is High, and so is kin at a distance of exactly 2. Normal-or-closer kin is
 * Medium, and any other kin is Low.
 */
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Evaluator.Importance.RevisedRules
{
    internal class IsKinMemberBaseRule : IImportanceBase
    {
        private readonly Game Game;
        private readonly KinshipDom KinshipDom;

        public IsKinMemberBaseRule(Game game)
        {
            Game = game;
            KinshipDom = Game.Domains.Get<KinshipDom>();
        }

        public bool IsApplicable(Character character)
        {
            return KinshipDom.AreKinRelated(Game.PlayerCharacter, character);
        }

        public ImportanceLevel GetImportance(Character character)
        {
            var playerCharacter = Game.PlayerCharacter;

            if (playerCharacter.Father == character || playerCharacter.Mother == character
                || character.Father == playerCharacter || character.Mother == playerCharacter)
            {
                return ImportanceLevel.High;
            }

            if (KinshipDom.GetKinDistanceBetween(character, playerCharacter) == 2)
            {
                return ImportanceLevel.High;
            }

            if (KinshipDom.AreNormalOrCloserKin(character, playerCharacter))
            {
                return ImportanceLevel.Medium;
            }

            return ImportanceLevel.Low;
        }

        public void AppendReason(LazyText text, Character character)
        {
            var playerCharacter = Game.PlayerCharacter;
            // The text depends only on whether the two are normal-or-closer kin, not on the level
            // GetImportance returns. The closer-kin text is filled in with the player and the
            // target character.
            if (KinshipDom.AreNormalOrCloserKin(playerCharacter, character))
            {
                text.Append(Game.GetText("ImportanceRule.IsKinMember.Closer", "PC", playerCharacter, "Target", character));
            }
            else
            {
                text.Append(Parameters.GetString("ImportanceRule.IsKinMember.Distant"));
            }
        }
    }
}
