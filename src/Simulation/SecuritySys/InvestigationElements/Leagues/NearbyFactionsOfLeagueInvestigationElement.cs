/*
 * Reveals, one per discovery, a hidden faction from the league's
 * LeagueProximity.NearbyFactionList. The three overrides scan that list in the same order with the
 * same visibility test. As long as visibility does not change between calls, the faction Discover
 * reveals is the one whose capital GetDiscoveryLocation returns. The difficulty is always High.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Simulation.ProximitySys.Components;
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.Evaluator;


namespace Telmetra.StarDynasties.Engine.Simulation.SecuritySys.InvestigationElements.Leagues {
    internal class NearbyFactionsOfLeagueInvestigationElement : InvestigationElement<League> {


        public NearbyFactionsOfLeagueInvestigationElement(Game game) : base(game) {}


        protected override bool CanBeDiscovered(League subject) {
            // If any nearby faction of the league is not visible, return true, otherwise return false
            IList<Faction> factionSourceList = subject.Get<LeagueProximity>().NearbyFactionList;

            foreach (Faction faction in factionSourceList)
            {
                if (!VisibilityDom.IsVisible(faction))
                {
                    return true;
                }
            }

            return false;
        }

        protected override InvestigationDifficulty GetDifficulty(Character investigator, League subject) {
            // always High
            return InvestigationDifficulty.High;
        }

        protected override EventUpdateChangeRecord Discover(League subject, IList<Character> appendInfoChars)
        {
            // Uncover a nearby faction of the league that is currently not visible
            IList<Faction> factionSourceList = subject.Get<LeagueProximity>().NearbyFactionList;

            foreach (Faction faction in factionSourceList)
            {
                if (!VisibilityDom.IsVisible(faction))
                {
                    VisibilityDom.EnsureAwarenessOf(faction);
                    // The revealed faction comes before the league in the record's arguments.
                    return EventUpdateChangeRecord.Get(Game, "Security.Investigation.NearbyFactionOfLeagueRecord", faction, subject);
                }
            }

            // Otherwise, return null
            return null;
        }

        protected override StarSystem GetDiscoveryLocation(League subject)
        {
                        IList<Faction> factionSourceList = subject.Get<LeagueProximity>().NearbyFactionList;

            foreach (Faction faction in factionSourceList)
            {
                if (!VisibilityDom.IsVisible(faction))
                {
                    // Example: with nearby factions [F1 visible, F2 hidden], the location is F2's
                    // capital system, and F2 is also the faction Discover reveals.
                    return faction.CapitalSystem;
                }
            }

            // Reached when every nearby faction is visible or the list is empty; the league's own
            // capital is used.
            return subject.GetCapitalSystem();
        }
    }
}
