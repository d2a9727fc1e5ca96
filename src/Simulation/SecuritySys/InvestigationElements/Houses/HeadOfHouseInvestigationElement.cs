using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Evaluator;

namespace Telmetra.StarDynasties.Engine.Simulation.SecuritySys.InvestigationElements.Houses {
    /// <summary>
    /// Investigation element that reveals a house's legal head, or else its acting head.
    /// </summary>
    internal class HeadOfHouseInvestigationElement : InvestigationElement<House> {


        public HeadOfHouseInvestigationElement(Game game) : base(game) {}


        /// <summary>
        /// The legal head is checked first; the acting head counts only when the legal head is null
        /// or already visible.
        /// </summary>
        protected override bool CanBeDiscovered(House subject) {
            // true if the legal head of the house has not yet been discovered
            if (subject.LegalHead != null && !VisibilityDom.IsVisible(subject.LegalHead))
            {
                return true;
            }
            // ... Or if the acting head of the house is not null and has not been discovered
            if (subject.GetActingHead() != null && !VisibilityDom.IsVisible(subject.GetActingHead()))
            {
                return true;
            }

            // otherwise, return false
            return false;
        }

        /// <summary>
        /// Uses the same precedence as Discover, so the difficulty always matches the head that
        /// would be revealed.
        /// </summary>
        protected override InvestigationDifficulty GetDifficulty(Character investigator, House subject) {

            // Low if the head is undiscovered and investigator is not aware of it, otherwise none
            if (subject.LegalHead != null && !VisibilityDom.IsVisible(subject.LegalHead))
            {
                return investigator.IsAwareOf(subject.LegalHead) ? InvestigationDifficulty.None : InvestigationDifficulty.Low;
            }

            // Low if the acting head is undiscovered and investigator is not aware of it, otherwise none
            if (subject.GetActingHead() != null && !VisibilityDom.IsVisible(subject.GetActingHead()))
            {
                return investigator.IsAwareOf(subject.GetActingHead()) ? InvestigationDifficulty.None : InvestigationDifficulty.Low;
            }

            return InvestigationDifficulty.None;
            
        }

        /// <summary>
        /// Reveals one head per call. The legal head takes priority, and the acting head is left
        /// for a later investigation.
        /// </summary>
        protected override EventUpdateChangeRecord Discover(House subject, IList<Character> appendInfoChars) {

            // if the legal head has yet not been discovered, un-conceal the legal head
            if (subject.LegalHead != null && !VisibilityDom.IsVisible(subject.LegalHead))
            {
                VisibilityDom.EnsureAwarenessOf(Game.PlayerCharacter, subject.LegalHead);
                appendInfoChars.Add(subject.LegalHead);
                // Legal and acting reveals use separate record keys so the event can say which
                // head was found.
                return EventUpdateChangeRecord.Get(Game, "Security.Investigation.HeadOfHouseRecord.Legal", subject, subject.LegalHead);
            }

            // ... Otherwise, if the acting head has not been discovered
            if (subject.GetActingHead() != null && !VisibilityDom.IsVisible(subject.GetActingHead()))
            {
                VisibilityDom.EnsureAwarenessOf(Game.PlayerCharacter, subject.GetActingHead());
                appendInfoChars.Add(subject.GetActingHead());
                return EventUpdateChangeRecord.Get(Game, "Security.Investigation.HeadOfHouseRecord.Acting", subject, subject.GetActingHead());
            }

            // Otherwise, return null
            return null;
        }
    }
}
