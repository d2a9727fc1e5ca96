/*
 * Reveals, one per discovery, a hidden faction from the league's FactionList other than its
 * MasterFaction. All three overrides skip the master faction and test visibility in the same list
 * order. While visibility is unchanged, the reveal and the discovery location concern the same
 * faction. The difficulty is always Medium.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Simulation.ProximitySys.Components;
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.Evaluator;


namespace Telmetra.StarDynasties.Engine.Simulation.SecuritySys.InvestigationElements.Leagues {
    internal class VassalFactionsOfLeagueInvestigationElement : InvestigationElement<League> {


        public VassalFactionsOfLeagueInvestigationElement(Game game) : base(game) {}


        protected override bool CanBeDiscovered(League subject) {
            // True if any vassal faction of the league is not visible
            IList<Faction> factionSourceList = subject.FactionList;

            foreach (Faction faction in factionSourceList)
            {
                // The master faction is excluded even when hidden. With FactionList [M master and
                // hidden, V1 visible, V2 hidden], M and V1 are skipped and V2 makes this true.
                if (faction != subject.MasterFaction && !VisibilityDom.IsVisible(faction))
                {
                    return true;
                }
            }

            // A league whose only hidden member is its master faction is therefore never
            // discoverable here.
            return false;
        }

        protected override InvestigationDifficulty GetDifficulty(Character investigator, League subject)
        {
            // always Medium
            return InvestigationDifficulty.Medium;
        }

        protected override EventUpdateChangeRecord Discover(League subject, IList<Character> appendInfoChars)
        {
            // Uncover a non visible vassal faction of the league

            IList<Faction> factionSourceList = subject.FactionList;

            foreach (Faction faction in factionSourceList)
            {
                if (faction != subject.MasterFaction && !VisibilityDom.IsVisible(faction))
                {
                    VisibilityDom.EnsureAwarenessOf(faction);
                    return EventUpdateChangeRecord.Get(Game, "Security.Investigation.VassalFactionOfLeagueRecord", faction, subject);
                }
            }

            // Otherwise, return null
            return null;
        }

        protected override StarSystem GetDiscoveryLocation(League subject)
        {
            IList<Faction> factionSourceList = subject.FactionList;

            foreach (Faction faction in factionSourceList)
            {
                if (faction != subject.MasterFaction && !VisibilityDom.IsVisible(faction))
                {
                    return faction.CapitalSystem;
                }
            }

            // With no hidden vassal, the location falls back to the league's capital system.
            return subject.GetCapitalSystem();
        }
    }
}
