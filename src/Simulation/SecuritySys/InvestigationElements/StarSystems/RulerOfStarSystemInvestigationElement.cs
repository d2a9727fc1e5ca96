using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.Evaluator;


namespace Telmetra.StarDynasties.Engine.Simulation.SecuritySys.InvestigationElements.StarSystems {
    /// <summary>
    /// Investigation element that reveals the current ruler of a star system.
    /// </summary>
    internal class RulerOfStarSystemInvestigationElement :
        InvestigationElement<StarSystem> {


        public RulerOfStarSystemInvestigationElement(Game game) : base(game) {}


        /// <summary>
        /// A system with no current ruler is never discoverable here, which keeps Discover from
        /// working on a null ruler.
        /// </summary>
        protected override bool CanBeDiscovered(StarSystem subject) {
            // true if the Ruling Dynasty's Head has not yet been discovered
            return subject.GetCurrentRuler() != null && !VisibilityDom.IsVisible(subject.GetCurrentRuler());
        }

        /// <summary>
        /// None when the investigator already knows the ruler, even though the ruler is not yet
        /// visible.
        /// </summary>
        protected override InvestigationDifficulty GetDifficulty(Character investigator, StarSystem subject) {

            // Low if the investigator is not aware of the ruler, otherwise none
            return investigator.IsAwareOf(subject.GetCurrentRuler()) ? InvestigationDifficulty.None : InvestigationDifficulty.Low;
        }

        protected override EventUpdateChangeRecord Discover(StarSystem subject, IList<Character> appendInfoChars) {
            // un-conceal the head of the Ruling Dynasty
            VisibilityDom.EnsureAwarenessOf(Game.PlayerCharacter, subject.GetCurrentRuler());
            // The revealed ruler is passed back through appendInfoChars so callers can add
            // character info to the event.
            appendInfoChars.Add(subject.GetCurrentRuler());
            return EventUpdateChangeRecord.Get(Game, "Security.Investigation.RulerOfStarSystemRecord", subject, subject.GetCurrentRuler());
        }
    }
}
