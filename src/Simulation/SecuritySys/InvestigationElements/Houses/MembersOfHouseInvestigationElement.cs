using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Evaluator;

namespace Telmetra.StarDynasties.Engine.Simulation.SecuritySys.InvestigationElements.Houses {
    /// <summary>
    /// Investigation element that reveals one hidden living member of a house.
    /// </summary>
    internal class MembersOfHouseInvestigationElement : InvestigationElement<House> {


        public MembersOfHouseInvestigationElement(Game game) : base(game) {}


        protected override bool CanBeDiscovered(House subject) {
            // returns true if any member of the house has not yet been discovered, otherwise returns false
            foreach (Character member in subject.LivingMemberList)
            {
                if (!VisibilityDom.IsVisible(member))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Only the first hidden living member is rated, and that member is the one Discover
        /// reveals.
        /// </summary>
        protected override InvestigationDifficulty GetDifficulty(Character investigator, House subject) {

            // None if the investigator is aware of the undiscovered member, otherwise Low
            foreach (Character member in subject.LivingMemberList)
            {
                if (!VisibilityDom.IsVisible(member))
                {
                    return investigator.IsAwareOf(member) ? InvestigationDifficulty.None : InvestigationDifficulty.Low;
                }
            }

            return InvestigationDifficulty.None;
        }

        /// <summary>
        /// Reveals a single member per call, in LivingMemberList order.
        /// </summary>
        protected override EventUpdateChangeRecord Discover(House subject, IList<Character> appendInfoChars) {
            // un-conceals one undiscovered member
            foreach (Character member in subject.LivingMemberList)
            {
                if (!VisibilityDom.IsVisible(member))
                {
                    VisibilityDom.EnsureAwarenessOf(Game.PlayerCharacter, member);
                    appendInfoChars.Add(member);
                    return EventUpdateChangeRecord.Get(Game, "Security.Investigation.MemberOfHouseRecord", member, subject);
                }
            }

            return null;
        }

        /// <summary>
        /// Places the secret where the member that Discover would reveal currently is.
        /// </summary>
        protected override StarSystem GetDiscoveryLocation(House subject)
        {
            // location of an undiscovered member of the house
            foreach (Character member in subject.LivingMemberList)
            {
                if (!VisibilityDom.IsVisible(member))
                {
                    return member.Location;
                }
            }

            // if none, use home system
            return subject.HomeSystem;
        }
    }
}
