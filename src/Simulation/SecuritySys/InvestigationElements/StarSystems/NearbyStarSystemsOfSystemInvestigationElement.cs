/*
 * Reveals, one per discovery, a colonized star system near the subject system that is not yet
 * visible, taken from its StarProximity.NearbySystemList. The three overrides scan that list from
 * index 0 with the same colonized-and-hidden test. While visibility is unchanged, Discover reveals
 * the first match and GetDiscoveryLocation returns that same system. The difficulty is always
 * Medium.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.ProximitySys;


namespace Telmetra.StarDynasties.Engine.Simulation.SecuritySys.InvestigationElements.StarSystems {
    internal class NearbyStarSystemsOfSystemInvestigationElement :
        InvestigationElement<StarSystem> {


        public NearbyStarSystemsOfSystemInvestigationElement(Game game) : base(game) {}


        protected override bool CanBeDiscovered(StarSystem subject) {
            // If any colonized Star System within StarProximity is not visible, return true, otherwise return false
            IList<StarSystem> starSystemList = subject.Get<StarProximity>().NearbySystemList;

            for (int i = 0; i < starSystemList.Count; i++)
            {
                if (starSystemList[i].IsColonized && !VisibilityDom.IsVisible(starSystemList[i]))
                {
                    return true;
                }
            }

            return false;
        }

        protected override InvestigationDifficulty GetDifficulty(Character investigator, StarSystem subject) {
            // always Medium
            return InvestigationDifficulty.Medium;
        }

        protected override EventUpdateChangeRecord Discover(StarSystem subject, IList<Character> appendInfoChars)
        {
            IList<StarSystem> starSystemList = subject.Get<StarProximity>().NearbySystemList;

            for (int i = 0; i < starSystemList.Count; i++)
            {
                // Hidden but uncolonized systems are passed over. With [A colonized and visible, B
                // uncolonized and hidden, C colonized and hidden], C is revealed and a later call
                // finds nothing more.
                if (starSystemList[i].IsColonized && !VisibilityDom.IsVisible(starSystemList[i]))
                {
                    VisibilityDom.EnsureAwarenessOf(starSystemList[i]);
                    // The revealed system comes before the subject system in the record's
                    // arguments.
                    return EventUpdateChangeRecord.Get(Game, "Security.Investigation.NearbySystemOfSystemRecord",
                                                       starSystemList[i], subject);
                }
            }

            // If none, return null
            return null;
        }

        protected override StarSystem GetDiscoveryLocation(StarSystem subject)
        {
            // Secrets should appear at the location of Star systems

            IList<StarSystem> starSystemList = subject.Get<StarProximity>().NearbySystemList;

            for (int i = 0; i < starSystemList.Count; i++)
            {
                if (starSystemList[i].IsColonized && !VisibilityDom.IsVisible(starSystemList[i]))
                {
                    return starSystemList[i];
                }
            }

            // With no hidden colonized neighbour, the secret is placed at the subject system
            // itself.
            return subject;
        }
    }
}
