/*
 * Reveals the faction that owns a star system to the viewer's visibility domain. The system
 * qualifies only while it has a faction that is not yet visible, and finding it is always rated
 * low difficulty.
 */
using Telmetra.StarDynasties.Engine.Evaluator;

namespace Telmetra.StarDynasties.Engine.Simulation.SecuritySys.InvestigationElements.StarSystems {
    class FactionOfStarSystemInvestigationElement : InvestigationElement<StarSystem> {
        public FactionOfStarSystemInvestigationElement(Game game) : base(game) {}

        protected override bool CanBeDiscovered(StarSystem subject) {
            return subject.Faction != null && !this.VisibilityDom.IsVisible(subject.Faction);
        }

        protected override InvestigationDifficulty GetDifficulty(Character investigator, StarSystem subject) {
            return InvestigationDifficulty.Low;
        }

        /// <summary>
        /// Awareness is granted before the record is built, and the record names both the system
        /// and its faction.
        /// </summary>
        protected override EventUpdateChangeRecord Discover(StarSystem subject, System.Collections.Generic.IList<Character> appendInfoChars) {
            this.VisibilityDom.EnsureAwarenessOf(subject.Faction);
            return EventUpdateChangeRecord.Get(this.Game, "Security.Investigation.FactionOfStarSystemRecord", subject, subject.Faction);
        }
    }
}
