/*
 * Reveals factions near a star system, as listed by the system's StarProximity component, at
 * medium difficulty. Each discovery reveals one unseen faction. GetDiscoveryLocation points to
 * that faction's capital rather than the investigated system.
 */
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.ProximitySys;

namespace Telmetra.StarDynasties.Engine.Simulation.SecuritySys.InvestigationElements.StarSystems {
    class NearbyFactionsOfStarSystemInvestigationElement : InvestigationElement<StarSystem> {
        public NearbyFactionsOfStarSystemInvestigationElement(Game game) : base(game) {}

        protected override bool CanBeDiscovered(StarSystem subject) {
            foreach(var faction in subject.Get<StarProximity>().NearbyFactionList) {
                if(!this.VisibilityDom.IsVisible(faction)) {
                    return true;
                }
            }
            return false;
        }

        protected override InvestigationDifficulty GetDifficulty(Character investigator, StarSystem subject) {
            return InvestigationDifficulty.Medium;
        }

        /// <summary>
        /// Makes the first faction that is not visible known and stops there. Later calls move on
        /// to the next hidden faction in the list.
        /// </summary>
        protected override EventUpdateChangeRecord Discover(StarSystem subject, System.Collections.Generic.IList<Character> appendInfoChars) {
            foreach(var faction in subject.Get<StarProximity>().NearbyFactionList) {
                if(!this.VisibilityDom.IsVisible(faction)) {
                    this.VisibilityDom.EnsureAwarenessOf(faction);
                    return EventUpdateChangeRecord.Get(this.Game, "Security.Investigation.NearbyFactionOfSystemRecord", faction, subject);
                }
            }
            return null;
        }

        /// <summary>
        /// Uses the same first-unseen scan as Discover. As long as visibility does not change
        /// between the two calls, the location is the capital of the faction that Discover reveals.
        /// It falls back to the subject itself once every nearby faction is visible.
        /// </summary>
        protected override StarSystem GetDiscoveryLocation(StarSystem subject) {
            foreach(var faction in subject.Get<StarProximity>().NearbyFactionList) {
                if(!this.VisibilityDom.IsVisible(faction)) {
                    return faction.CapitalSystem;
                }
            }
            return subject;
        }
    }
}
