/*
 * Reveals, one per discovery, a faction that the subject's FactionProximity lists as nearby and
 * that is still hidden. CanBeDiscovered, Discover and GetDiscoveryLocation walk the same
 * NearbyFactionList in the same order with the same visibility test. While visibility does not
 * change between calls, they all settle on the first hidden neighbour. The difficulty is always
 * Medium.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.ProximitySys;

namespace Telmetra.StarDynasties.Engine.Simulation.SecuritySys.InvestigationElements.Factions
{
    internal class NearbyFactionsOfFactionInvestigationElement : InvestigationElement<Faction>
    {
        public NearbyFactionsOfFactionInvestigationElement(Game game) : base(game) { }

        protected override bool CanBeDiscovered(Faction subject)
        {
            IList<Faction> nearbyFactions = subject.Get<FactionProximity>().NearbyFactionList;

            // if any nearby faction is not visible
            foreach (Faction nearbyFaction in nearbyFactions)
            {
                if (!VisibilityDom.IsVisible(nearbyFaction))
                {
                    return true;
                }
            }

            // An empty neighbour list also ends here, so a faction with no nearby factions is
            // never discoverable.
            return false;
        }

        protected override InvestigationDifficulty GetDifficulty(Character investigator, Faction subject)
        {
            // Medium
            return InvestigationDifficulty.Medium;
        }

        protected override EventUpdateChangeRecord Discover(Faction subject, IList<Character> appendInfoChars)
        {
            // Reveal one nearby faction that is not discovered
            IList<Faction> nearbyFactions = subject.Get<FactionProximity>().NearbyFactionList;

            foreach (Faction nearbyFaction in nearbyFactions)
            {
                // Only the first hidden neighbour is revealed. With neighbours [A visible, B
                // hidden, C hidden], this call reveals B; a later call finds B visible and reveals
                // C.
                if (!VisibilityDom.IsVisible(nearbyFaction))
                {
                    VisibilityDom.EnsureAwarenessOf(nearbyFaction);
                    return EventUpdateChangeRecord.Get(Game, "Security.Investigation.NearbyFactionsOfFactionRecord", subject, nearbyFaction);
                }
            }

            // if none, return null
            return null;
        }

        protected override StarSystem GetDiscoveryLocation(Faction subject)
        {
            IList<Faction> nearbyFactions = subject.Get<FactionProximity>().NearbyFactionList;

            // Return the location of nearby faction that is not discovered
            foreach (Faction nearbyFaction in nearbyFactions)
            {
                if (!VisibilityDom.IsVisible(nearbyFaction))
                {
                    // The secret is placed at the hidden neighbour's capital, which belongs to the
                    // same faction Discover would reveal.
                    return nearbyFaction.CapitalSystem;
                }
            }

            // if none, return the capital system of the faction
            return subject.CapitalSystem;
        }
    }
}
