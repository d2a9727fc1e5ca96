/*
 * All three overrides scan the faction's own SystemList in order with the same visibility test.
 * Each discovery therefore reveals the first hidden system, and the location points at that same
 * system while nothing else changes visibility. Colonization is not checked here. The difficulty
 * is always Medium.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Evaluator;

namespace Telmetra.StarDynasties.Engine.Simulation.SecuritySys.InvestigationElements.Factions
{
    /// <summary>
    /// Reveals a system that is owned by a faction but not yet visible
    /// </summary>
    internal class SystemsOfFactionInvestigationElement : InvestigationElement<Faction>
    {
        public SystemsOfFactionInvestigationElement(Game game) : base(game) { }

        protected override bool CanBeDiscovered(Faction subject)
        {
            foreach (StarSystem system in subject.SystemList)
            {
                if (!VisibilityDom.IsVisible(system))
                {
                    return true;
                }
            }

            // An empty SystemList, or one whose systems are all visible, makes the element
            // undiscoverable.
            return false;
        }

        protected override InvestigationDifficulty GetDifficulty(Character investigator, Faction subject)
        {
            // Medium
            return InvestigationDifficulty.Medium;
        }

        protected override EventUpdateChangeRecord Discover(Faction subject, IList<Character> appendInfoChars)
        {
            // return one undiscovered system of Faction
            foreach (StarSystem system in subject.SystemList)
            {
                if (!VisibilityDom.IsVisible(system))
                {
                    VisibilityDom.EnsureAwarenessOf(system);
                    // The revealed system comes before the faction in the record's arguments.
                    return EventUpdateChangeRecord.Get(Game, "Security.Investigation.SystemOfFactionRecord", system, subject);
                }
            }

            //otherwise return null
            return null;
        }

        protected override StarSystem GetDiscoveryLocation(Faction subject)
        {
            // Return an undiscovered system of a faction (or else, the capital system)
            foreach (StarSystem system in subject.SystemList)
            {
                if (!VisibilityDom.IsVisible(system))
                {
                    return system;
                }
            }

            // Reached when every owned system is visible. With SystemList [A visible, B visible],
            // the location is the faction's capital.
            return subject.CapitalSystem;
        }
    }
}
