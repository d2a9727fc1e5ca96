/*
 * Raises a character's importance when the approval between them and the player character is
 * strongly negative, and supplies the matching reason text.
 */
using Telmetra.StarDynasties.Engine.Simulation.Relationships;

namespace Telmetra.StarDynasties.Engine.Evaluator.Importance.Rules
{
    internal class StrongOpinionRule : IImportanceRule
    {
        private readonly Game Game;
        private readonly RelationshipsDom RelationshipsDom;

        public StrongOpinionRule(Game game)
        {
            this.Game = game;
            this.RelationshipsDom = this.Game.Domains.Get<RelationshipsDom>();
        }

        /// <summary>
        /// The score is the approval for the pair (player, character) plus half the approval for
        /// (character, player). Example: -0.6 and -0.4 give -0.8, so the modifier is 1; -0.8 and
        /// -0.6 give -1.1, so it is 2. With no player character the modifier is 0.
        /// </summary>
        public int GetModifier(Character character, bool ignoreUserPreference)
        {
            var playerCharacter = this.Game.PlayerCharacter;
            if (playerCharacter != null)
            {
                float approval = this.RelationshipsDom.GetDecayableApprovalTowards(playerCharacter, character);
                float approvalBack = this.RelationshipsDom.GetDecayableApprovalTowards(character, playerCharacter);
                if (approval + (approvalBack * 0.5f) < -1f)
                {
                    return 2;
                }
                if (approval + (approvalBack * 0.5f) < -0.75f)
                {
                    return 1;
                }
            }
            return 0;
        }

        public void AppendReason(Text.LazyText text, Character character)
        {
            var playerCharacter = this.Game.PlayerCharacter;
            if (playerCharacter != null)
            {
                float approval = this.RelationshipsDom.GetDecayableApprovalTowards(playerCharacter, character);
                float approvalBack = this.RelationshipsDom.GetDecayableApprovalTowards(character, playerCharacter);
                // Only the lower threshold is used, so the text appears whenever the modifier is 1
                // or 2.
                if (approval + (approvalBack * 0.5f) < -0.75f)
                {
                    text.Append("Bad blood between you");
                }
            }
        }
    }
}
