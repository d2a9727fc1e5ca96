/*
 * Reveals the houses resident in a star system, one per successful discovery, at high difficulty.
 * CanBeDiscovered and Discover scan the same resident list for a house that is not yet visible.
 */
using Telmetra.StarDynasties.Engine.Evaluator;

namespace Telmetra.StarDynasties.Engine.Simulation.SecuritySys.InvestigationElements.StarSystems {
    class HousesOfStarSystemInvestigationElement : InvestigationElement<StarSystem> {
        public HousesOfStarSystemInvestigationElement(Game game) : base(game) {}

        protected override bool CanBeDiscovered(StarSystem subject) {
            foreach(var house in subject.ResidentHouseList) {
                if(!this.VisibilityDom.IsVisible(house)) {
                    return true;
                }
            }
            return false;
        }

        protected override InvestigationDifficulty GetDifficulty(Character investigator, StarSystem subject) {
            return InvestigationDifficulty.High;
        }

        /// <summary>
        /// Only the first unseen house is revealed per call, so a system with three hidden houses
        /// needs three discoveries. The null return is reached only when no resident house is
        /// hidden, which CanBeDiscovered already rules out.
        /// </summary>
        protected override EventUpdateChangeRecord Discover(StarSystem subject, System.Collections.Generic.IList<Character> appendInfoChars) {
            foreach(var house in subject.ResidentHouseList) {
                if(!this.VisibilityDom.IsVisible(house)) {
                    this.VisibilityDom.EnsureAwarenessOf(house);
                    return EventUpdateChangeRecord.Get(this.Game, "Security.Investigation.HouseOfSystemRecord", house, subject);
                }
            }
            return null;
        }
    }
}
