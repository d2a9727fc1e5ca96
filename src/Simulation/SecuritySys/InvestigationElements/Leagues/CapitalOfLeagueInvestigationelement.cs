/*
 * Reveals a league's capital star system. It can be discovered only while GetCapitalSystem returns
 * a system that is not visible, and the difficulty is always Low. Discovery un-conceals that
 * system and returns a record naming the league and the capital.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.Evaluator;


namespace Telmetra.StarDynasties.Engine.Simulation.SecuritySys.InvestigationElements.Leagues {
    internal class CapitalOfLeagueInvestigationElement :
        InvestigationElement<League> {


        public CapitalOfLeagueInvestigationElement(Game game) : base(game) {}


        protected override bool CanBeDiscovered(League subject) {
            return subject.GetCapitalSystem() != null && !VisibilityDom.IsVisible(subject.GetCapitalSystem());
        }

        protected override InvestigationDifficulty GetDifficulty(Character investigator, League subject) {
            return InvestigationDifficulty.Low;
        }

        /// <summary>
        /// Uses the same GetCapitalSystem result that CanBeDiscovered tested, so it expects a
        /// non-null capital.
        /// </summary>
        protected override EventUpdateChangeRecord Discover(League subject, IList<Character> appendInfoChars) {
            // Un-conceal the capital of the league
            VisibilityDom.EnsureAwarenessOf(subject.GetCapitalSystem());
            return EventUpdateChangeRecord.Get(Game, "Security.Investigation.CapitalOfLeagueRecord", subject, subject.GetCapitalSystem());

        }
    }
}
