/*
 * Importance rule for members of ruling houses other than the player's, excluding the heads
 * themselves. Some members count as close to the house's legal head: its parents, children and
 * spouse, plus any council member. Such a member is Low when IsRulerBaseRule rates that head High
 * or above. Everyone else is Lowest. AppendReason recomputes the level to choose between two
 * texts.
 */
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Evaluator.Importance.RevisedRules
{
    internal class IsRulingHouseMemberBaseRule : IImportanceBase
    {
        private readonly Game Game;
        private readonly PersonalDom PersonalDom;
        private readonly RolesDom RolesDom;
        /// <summary>
        /// A private instance, with scratch lists of its own.
        /// </summary>
        private readonly IsRulerBaseRule IsRulerBaseRule;

        public IsRulingHouseMemberBaseRule(Game game)
        {
            Game = game;
            PersonalDom = Game.Domains.Get<PersonalDom>();
            RolesDom = Game.Domains.Get<RolesDom>();
            IsRulerBaseRule = new IsRulerBaseRule(Game);
        }

        public bool IsApplicable(Character character)
        {
            return character.House != null
                   && character.House.IsRuling()
                   && !character.IsHead()
                   && !character.House.IsPlayerHouse();
        }

        public ImportanceLevel GetImportance(Character character)
        {
            // If the house has no legal head, every member stays at Lowest.
            var head = character.House.LegalHead;
            if (head != null 
                && (head.Father == character || head.Mother == character
                    || character.Father == head || character.Mother == head || PersonalDom.GetSpouse(character) == head
                    || RolesDom.IsCouncilMember(character)))
            {
                // Relies on the enum ordering, so any level at or above High counts.
                if (IsRulerBaseRule.GetImportance(head) >= ImportanceLevel.High)
                {
                    return ImportanceLevel.Low;
                }
            }

            return ImportanceLevel.Lowest;
        }

        public void AppendReason(LazyText text, Character character)
        {
            if (GetImportance(character) == ImportanceLevel.Low)
            {
                text.Append(Parameters.GetString("ImportanceRule.IsRulingHouseMember.Important"));
            }
            else
            {
                text.Append(Parameters.GetString("ImportanceRule.IsRulingHouseMember"));
            }
        }
    }
}
