/*
 * Reveals the house that rules a star system. It can be discovered only while RulingHouse is set
 * and not visible, and the difficulty is always Low. Discovery passes the house to
 * EnsureAwarenessOf and returns a record naming the system and the house.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Evaluator;

namespace Telmetra.StarDynasties.Engine.Simulation.SecuritySys.InvestigationElements.StarSystems {
    internal class RulingHouseOfStarSystemInvestigationElement :
        InvestigationElement<StarSystem> {


        public RulingHouseOfStarSystemInvestigationElement(Game game) : base(game) {}


        protected override bool CanBeDiscovered(StarSystem subject) {
            // true if the Ruling Dynasty has not yet been discovered
            return subject.RulingHouse != null && !VisibilityDom.IsVisible(subject.RulingHouse);
        }

        protected override InvestigationDifficulty GetDifficulty(Character investigator, StarSystem subject) {
            // Low
            return InvestigationDifficulty.Low;
        }

        /// <summary>
        /// Adds nothing to the caller's character list and does not test RulingHouse for null, so
        /// it relies on CanBeDiscovered having returned true.
        /// </summary>
        protected override EventUpdateChangeRecord Discover(StarSystem subject, IList<Character> appendInfoChars) {
            // un-conceal the Ruling Dynasty
            VisibilityDom.EnsureAwarenessOf(subject.RulingHouse);
            return EventUpdateChangeRecord.Get(Game, "Security.Investigation.RulingHouseOfStarSystemRecord", subject, subject.RulingHouse);

        }
    }
}
