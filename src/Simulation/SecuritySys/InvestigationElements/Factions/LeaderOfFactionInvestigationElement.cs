/*
 * Reveals a faction's current leader. It can be discovered while the faction has a leader who is
 * not visible. The difficulty is None when the investigator is already aware of that leader and
 * Low otherwise. Discovery calls EnsureAwarenessOf for the player character and the leader,
 * appends the leader to the caller's character list, and returns a change record naming the
 * faction and the leader.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.Evaluator;

namespace Telmetra.StarDynasties.Engine.Simulation.SecuritySys.InvestigationElements.Factions
{
    internal class LeaderOfFactionInvestigationElement : InvestigationElement<Faction>
    {
        public LeaderOfFactionInvestigationElement(Game game) : base(game) { }

        protected override bool CanBeDiscovered(Faction subject)
        {
            return subject.GetCurrentLeader() != null && !VisibilityDom.IsVisible(subject.GetCurrentLeader());
        }

        protected override InvestigationDifficulty GetDifficulty(Character investigator, Faction subject)
        {
            return investigator.IsAwareOf(subject.GetCurrentLeader()) ? InvestigationDifficulty.None : InvestigationDifficulty.Low;
        }

        protected override EventUpdateChangeRecord Discover(Faction subject, IList<Character> appendInfoChars)
        {
            // un-conceal the Leader
            VisibilityDom.EnsureAwarenessOf(Game.PlayerCharacter, subject.GetCurrentLeader());
            appendInfoChars.Add(subject.GetCurrentLeader());
            return EventUpdateChangeRecord.Get(Game, "Security.Investigation.LeaderOfFactionRecord", subject, subject.GetCurrentLeader());
        }
    
    }
}
