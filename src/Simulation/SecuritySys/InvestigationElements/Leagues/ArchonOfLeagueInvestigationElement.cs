/*
 * Reveals a league's current archon. It can be discovered while the league has an archon who is
 * not visible. The difficulty is None if the investigator already knows of the archon and Low
 * otherwise. Discovery calls EnsureAwarenessOf for the player character and the archon, appends
 * the archon to the caller's list, and returns a record naming the league and the archon.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.Evaluator;


namespace Telmetra.StarDynasties.Engine.Simulation.SecuritySys.InvestigationElements.Leagues {
    internal class ArchonOfLeagueInvestigationElement :
        InvestigationElement<League> {


        public ArchonOfLeagueInvestigationElement(Game game) : base(game) {}


        protected override bool CanBeDiscovered(League subject) {
            return subject.GetCurrentArchon() != null && !VisibilityDom.IsVisible(subject.GetCurrentArchon());
        }

        protected override InvestigationDifficulty GetDifficulty(Character investigator, League subject) {
            return investigator.IsAwareOf(subject.GetCurrentArchon()) ? InvestigationDifficulty.None : InvestigationDifficulty.Low;
        }

        protected override EventUpdateChangeRecord Discover(League subject, IList<Character> appendInfoChars)
        {
            // Un-conceal the Archon
            VisibilityDom.EnsureAwarenessOf(Game.PlayerCharacter, subject.GetCurrentArchon());
            appendInfoChars.Add(subject.GetCurrentArchon());
            return EventUpdateChangeRecord.Get(Game, "Security.Investigation.ArchonOfLeagueRecord", subject, subject.GetCurrentArchon());
        }
    }
}
