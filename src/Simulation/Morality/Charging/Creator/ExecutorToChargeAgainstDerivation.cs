/*
 * Derives, for a given character, the head of the house that the linked victim would charge if
 * requesting justice against that character.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.Creator.Story.Context.Elements;
using Telmetra.StarDynasties.Engine.Persistence;

namespace Telmetra.StarDynasties.Engine.Simulation.Morality.Charging.Creator {

    class ExecutorToChargeAgainstDerivation : ComplexDerivation<Character, Character> {

        private Link<Character> VictimLink;
        private ChargingDom ChargingDom;

        public ExecutorToChargeAgainstDerivation() {
            HelpInfo = "The executor that the given victim would charge if requesting justice against\r\nthe given character";
            AddFixedChild(VictimLink = new Link<Character>("Victim", false));
        }

        protected override void OnRefsUpdated() {
            base.OnRefsUpdated();
            ChargingDom = Game == null ? null : Game.Domains.Get<ChargingDom>();
        }
        /// <summary>
        /// Adds nothing when the victim link is empty or ChargingDom finds no responsible house.
        /// Otherwise it yields that house's current head, the same person JusticeCharge.Executor
        /// returns for such a charge.
        /// </summary>
        protected override void Derive(Character character) {
            Character victim = VictimLink.Get();
            if (victim == null) {
                return;
            }

            House responsibleHouse = ChargingDom.GetHouseToCharge(victim, character);
            if (responsibleHouse == null) {
                return;
            }

            AddDerived(responsibleHouse.GetCurrentHead());
        }

        protected override string GetLogicalMultiplesScriptPrefix() {
            return null;
        }
    }

}
