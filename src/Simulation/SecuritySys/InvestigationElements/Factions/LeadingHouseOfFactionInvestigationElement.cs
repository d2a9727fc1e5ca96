/*
 * Reveals the house that leads a faction. It can be discovered only while the faction has a
 * leading house that is not yet visible, and the difficulty is always Low. Discovery passes that
 * house to EnsureAwarenessOf and returns a change record naming the faction and the house.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Evaluator;

namespace Telmetra.StarDynasties.Engine.Simulation.SecuritySys.InvestigationElements.Factions
{
    internal class LeadingHouseOfFactionInvestigationElement : InvestigationElement<Faction>
    {
        public LeadingHouseOfFactionInvestigationElement(Game game) : base(game) { }

        protected override bool CanBeDiscovered(Faction subject)
        {
            return subject.GetLeadingHouse() != null && !VisibilityDom.IsVisible(subject.GetLeadingHouse());
        }

        protected override InvestigationDifficulty GetDifficulty(Character investigator, Faction subject)
        {
           return InvestigationDifficulty.Low;
        }

        protected override EventUpdateChangeRecord Discover(Faction subject, IList<Character> appendInfoChars)
        {
            VisibilityDom.EnsureAwarenessOf(subject.GetLeadingHouse());
            return EventUpdateChangeRecord.Get(Game, "Security.Investigation.LeadingHouseOfFactionRecord", subject, subject.GetLeadingHouse());   
        }
    
    }
}
