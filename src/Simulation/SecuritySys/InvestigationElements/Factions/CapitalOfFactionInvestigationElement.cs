/*
 * Reveals a faction's capital star system. It can be discovered only while the faction has a
 * capital that is not yet visible, and the difficulty is always Low. On discovery it passes the
 * capital to EnsureAwarenessOf and returns a change record naming the capital and the faction.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Evaluator;

namespace Telmetra.StarDynasties.Engine.Simulation.SecuritySys.InvestigationElements.Factions {
    internal class CapitalOfFactionInvestigationElement : InvestigationElement<Faction> {


        public CapitalOfFactionInvestigationElement(Game game) : base(game) {}


        protected override bool CanBeDiscovered(Faction subject) {
            // true if the capital of the Faction has not yet been discovered
            return subject.CapitalSystem != null && !VisibilityDom.IsVisible(subject.CapitalSystem);
        }

        protected override InvestigationDifficulty GetDifficulty(Character investigator, Faction subject) {
            // Low
            return InvestigationDifficulty.Low;
        }

        /// <summary>
        /// No null check is made on CapitalSystem here, so this relies on CanBeDiscovered having
        /// returned true for this subject.
        /// </summary>
        protected override EventUpdateChangeRecord Discover(Faction subject, IList<Character> appendInfoChars) {

            // un-conceal the capital of the faction
            VisibilityDom.EnsureAwarenessOf(subject.CapitalSystem);
            return EventUpdateChangeRecord.Get(Game, "Security.Investigation.CapitalOfFactionRecord", subject.CapitalSystem, subject);

        }
    }
}
