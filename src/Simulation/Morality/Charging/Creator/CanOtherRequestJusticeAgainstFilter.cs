/*
 * Story filter that keeps a character only when the character reached through OtherLink may
 * request justice against it, as judged by ChargingDom.
 */
using JetBrains.Annotations;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;
using Telmetra.StarDynasties.Engine.Persistence;

namespace Telmetra.StarDynasties.Engine.Simulation.Morality.Charging.Creator {

    class CanOtherRequestJusticeAgainstFilter : FilterOnRelationship<Character, Character> {

        private ChargingDom ChargingDom;
        [UsedImplicitly] public CanOtherRequestJusticeAgainstFilter() : base(null) {
            HelpInfo = "Can the other character request justice against this character?";
        }
        protected override void OnRefsUpdated() {
            base.OnRefsUpdated();
            // Fetched again whenever references update; it is null while there is no Game, so
            // PassesFilter relies on this having run with a game.
            ChargingDom = Game == null ? null : Game.Domains.Get<ChargingDom>();
        }

        public override bool PassesFilter(Character character) {
            Character otherCharacter = OtherLink.Get();
            // A missing other character fails the filter, and only VisibleValidity.Valid passes.
            return otherCharacter != null && ChargingDom.CanRequestJusticeAgainst(otherCharacter, character) == VisibleValidity.Valid;
        }

        public override string GetDescriptionScript() {
            return "can be charged by " + OtherLink.GetDescriptionScript();
        }
    }

}
