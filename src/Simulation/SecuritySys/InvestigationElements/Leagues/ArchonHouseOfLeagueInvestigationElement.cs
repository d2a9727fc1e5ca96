/*
 * Reveals the house returned by GetArchonHouse for a league. It can be discovered only while that
 * house exists and is not visible, and the difficulty is always Low. Discovery passes the house to
 * EnsureAwarenessOf and returns a record naming the league and the house.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.Evaluator;


namespace Telmetra.StarDynasties.Engine.Simulation.SecuritySys.InvestigationElements.Leagues {
    internal class ArchonHouseOfLeagueInvestigationElement :
        InvestigationElement<League> {


        public ArchonHouseOfLeagueInvestigationElement(Game game) : base(game) {}


        protected override bool CanBeDiscovered(League subject) {
            return subject.GetArchonHouse() != null && !VisibilityDom.IsVisible(subject.GetArchonHouse());
        }

        protected override InvestigationDifficulty GetDifficulty(Character investigator, League subject)
        {
            return InvestigationDifficulty.Low;
        }

        /// <summary>
        /// No null check is made here, so this relies on CanBeDiscovered having found a non-null
        /// house.
        /// </summary>
        protected override EventUpdateChangeRecord Discover(League subject, IList<Character> appendInfoChars) {
            // Un-conceal the Archon House of the league
            VisibilityDom.EnsureAwarenessOf(subject.GetArchonHouse());
            return EventUpdateChangeRecord.Get(Game, "Security.Investigation.ArchonHouseOfLeagueRecord", subject, subject.GetArchonHouse());
        }
    }
}
