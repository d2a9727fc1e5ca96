/*
 * Reveals a house's council members one at a time, using the list returned by
 * RolesDom.GetCouncilMembers. All three overrides walk that list in the same order and stop at the
 * first member who is not visible. As long as visibility does not change between calls, the
 * difficulty is judged and the reveal is made for that same member.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Evaluator;

namespace Telmetra.StarDynasties.Engine.Simulation.SecuritySys.InvestigationElements.Houses {
    internal class CouncilMembersOfHouseInvestigationElement : InvestigationElement<House> {
        /// <summary>
        /// Fetched once in the constructor and reused by every method; it also supplies the
        /// revealed member's role for the record.
        /// </summary>
        private RolesDom RolesDom;

        public CouncilMembersOfHouseInvestigationElement(Game game) : base(game) {
            RolesDom = Game.Domains.Get<RolesDom>();
        }


        protected override bool CanBeDiscovered(House subject) {
            // returns true if any council member of the house has not yet been discovered, otherwise returns false
            foreach (Character member in RolesDom.GetCouncilMembers(subject))
            {
                if (!VisibilityDom.IsVisible(member))
                {
                    return true;
                }
            }

            return false;
        }

        protected override InvestigationDifficulty GetDifficulty(Character investigator, House subject) {

            // None if the investigator is aware of the undiscovered member, otherwise Low
            foreach (Character member in RolesDom.GetCouncilMembers(subject))
            {
                if (!VisibilityDom.IsVisible(member))
                {
                    // Only the first hidden member counts. If the investigator knows that member
                    // but not a later hidden one, the result is still None.
                    return investigator.IsAwareOf(member) ? InvestigationDifficulty.None : InvestigationDifficulty.Low;
                }
            }

            return InvestigationDifficulty.None;
        }

        protected override EventUpdateChangeRecord Discover(House subject, IList<Character> appendInfoChars) {
            // un-conceals one undiscovered council member
            foreach (Character member in RolesDom.GetCouncilMembers(subject))
            {
                if (!VisibilityDom.IsVisible(member))
                {
                    VisibilityDom.EnsureAwarenessOf(Game.PlayerCharacter, member);
                    appendInfoChars.Add(member);
                    return EventUpdateChangeRecord.Get(Game, "Security.Investigation.CouncilMembersOfHouseRecord", member, subject, RolesDom.GetRole(member));
                }
            }

            return null;
        }
    }
}
