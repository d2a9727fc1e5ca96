/*
 * Story effect that makes the linked victim charge the linked criminal through ChargingDom, but
 * only when that charge is currently allowed. Both links are fixed children added in the
 * constructor, and the domain reference is refreshed whenever references update.
 */
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.Creator.Story.Effects;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Evaluator;

namespace Telmetra.StarDynasties.Engine.Simulation.Morality.Charging.Creator {

    class DoRequestJusticeAgainstEffect : StoryNodeEffect {

        private ChargingDom ChargingDom;
        private Link<Character> VictimLink;
        private Link<Character> CriminalLink;

        public DoRequestJusticeAgainstEffect()
            : base(null, null) {
            AddFixedChild(VictimLink = new Link<Character>("Victim", false));
            AddFixedChild(CriminalLink = new Link<Character>("Criminal", false));
        }
        protected override void OnRefsUpdated() {
            base.OnRefsUpdated();
            ChargingDom = Game == null ? null : Game.Domains.Get<ChargingDom>();
        }

        /// <summary>
        /// Does nothing if either link resolves to null or if ChargingDom reports anything other
        /// than Valid, so the effect never creates a charge the validity check refuses.
        /// </summary>
        public override void Do(EventUpdate update, Decision decision) {
            Character victim = VictimLink.Get();
            if (victim == null) {
                return;
            }
            Character criminal = CriminalLink.Get();
            if (criminal == null) {
                return;
            }

            if (ChargingDom.CanRequestJusticeAgainst(victim, criminal) == VisibleValidity.Valid) {
                ChargingDom.Charge(victim, criminal);
            }
        }

        /// <summary>
        /// Builds the description from the two link scripts, victim first and criminal second.
        /// </summary>
        public override string GetDescriptionScript() {
            return VictimLink.GetDescriptionScript() + " requests justice for " +
                CriminalLink.GetDescriptionScript() + "'s crimes against them";
        }
    }

}
