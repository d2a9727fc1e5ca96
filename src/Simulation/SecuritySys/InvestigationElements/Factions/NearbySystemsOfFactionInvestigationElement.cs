/*
 * A nearby system counts only when it is colonized and not visible, so an uncolonized hidden
 * system never makes the faction discoverable. The three overrides scan FactionProximity's
 * NearbySystemList from index 0 with that same test. Discover reveals the first match and
 * GetDiscoveryLocation points at it, and each discovery leaves one fewer match for the next. The
 * difficulty is always High.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.ProximitySys;

namespace Telmetra.StarDynasties.Engine.Simulation.SecuritySys.InvestigationElements.Factions
{
    /// <summary>
    /// Reveals a colonized system near the faction
    /// that is not yet visible.
    /// </summary>
    internal class NearbySystemsOfFactionInvestigationElement : InvestigationElement<Faction>
    {
        public NearbySystemsOfFactionInvestigationElement(Game game) : base(game) { }

        protected override bool CanBeDiscovered(Faction subject)
        {
            IList<StarSystem> nearbyStarSystems = subject.Get<FactionProximity>().NearbySystemList;

            for (int i = 0; i < nearbyStarSystems.Count; i++)
            {
                // Example: with nearby systems [S1 uncolonized and hidden, S2 colonized and
                // visible, S3 colonized and hidden], S1 is skipped for being uncolonized, S2 for
                // being visible, and S3 makes this return true.
                if (nearbyStarSystems[i].IsColonized && !VisibilityDom.IsVisible(nearbyStarSystems[i]))
                {
                    return true;
                }
            }

            // Reached for an empty list or when every colonized neighbour is already visible.
            return false;
        }

        protected override InvestigationDifficulty GetDifficulty(Character investigator, Faction subject)
        {
            // High
            return InvestigationDifficulty.High;
        }

        protected override EventUpdateChangeRecord Discover(Faction subject, IList<Character> appendInfoChars)
        {
            // Reveal one nearby colonized system that is not discovered
            IList<StarSystem> nearbyStarSystems = subject.Get<FactionProximity>().NearbySystemList;

            for (int i = 0; i < nearbyStarSystems.Count; i++)
            {
                if (nearbyStarSystems[i].IsColonized && !VisibilityDom.IsVisible(nearbyStarSystems[i]))
                {
                    VisibilityDom.EnsureAwarenessOf(nearbyStarSystems[i]);
                    // The record lists the revealed system first and the faction second.
                    return EventUpdateChangeRecord.Get(Game, "Security.Investigation.NearbySystemOfFactionRecord", nearbyStarSystems[i], subject);
                }
            }

            // if none, return null
            return null;
        }

        protected override StarSystem GetDiscoveryLocation(Faction subject)
        {
            // Return a nearby colonized system that is not visible
            IList<StarSystem> nearbyStarSystems = subject.Get<FactionProximity>().NearbySystemList;

            for (int i = 0; i < nearbyStarSystems.Count; i++)
            {
                if (nearbyStarSystems[i].IsColonized && !VisibilityDom.IsVisible(nearbyStarSystems[i]))
                {
                    return nearbyStarSystems[i];
                }
            }

            // if none, return the capital system of the faction
            return subject.CapitalSystem;
            
        }
    }
}
