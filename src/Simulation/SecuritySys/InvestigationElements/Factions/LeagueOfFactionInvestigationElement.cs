/*
 * Reveals the league a faction belongs to. It can be discovered while the faction has a league
 * that is not visible, and the difficulty is always Low. Discovery un-conceals the league and
 * returns a record naming the faction and its league. It also places the secret at the league's
 * capital.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.Evaluator;

namespace Telmetra.StarDynasties.Engine.Simulation.SecuritySys.InvestigationElements.Factions
{
    internal class LeagueOfFactionInvestigationElement : InvestigationElement<Faction>
    {
        public LeagueOfFactionInvestigationElement(Game game) : base(game) { }

        protected override bool CanBeDiscovered(Faction subject)
        {
            return subject.League != null && !VisibilityDom.IsVisible(subject.League);
        }

        protected override InvestigationDifficulty GetDifficulty(Character investigator, Faction subject)
        {
            // Low
            return InvestigationDifficulty.Low;
        }

        protected override EventUpdateChangeRecord Discover(Faction subject, IList<Character> appendInfoChars)
        {
            // un-conceal the League
            VisibilityDom.EnsureAwarenessOf(subject.League);
            return EventUpdateChangeRecord.Get(Game, "Security.Investigation.LeagueOfFactionRecord", subject, subject.League);
        }

        /// <summary>
        /// Unlike CanBeDiscovered, this does not test League for null, so it expects a faction that
        /// has a league.
        /// </summary>
        protected override StarSystem GetDiscoveryLocation(Faction subject)
        {
            // Secret is discovered at the capital system of the league
            return subject.League.GetCapitalSystem();
        }
    }
}
