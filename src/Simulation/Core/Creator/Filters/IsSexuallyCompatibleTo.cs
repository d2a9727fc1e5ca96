/*
 * Passes characters who form a mutually attracted adult pair with the linked character. Attraction
 * is checked through the personal domain, cached when references refresh.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;

namespace Telmetra.StarDynasties.Engine.Simulation.Core.Creator.Filters {
    internal class IsSexuallyCompatibleTo : FilterOnRelationship<Character, Character> {
        private PersonalDom PersonalDom;

        protected override void OnRefsUpdated() {
            base.OnRefsUpdated();
            PersonalDom = Game?.Domains.Get<PersonalDom>();
        }

        public override bool PassesFilter(Character character) {
            Character otherChar = OtherLink.Get();

            // Both characters must be adults. Attraction is tested in both directions, and because
            // of short-circuiting, PersonalDom is consulted only once the adult checks succeed.
            return otherChar != null && character.IsAdult() && otherChar.IsAdult()
                && PersonalDom.IsSexuallyAttractedTo(character, otherChar) 
                && PersonalDom.IsSexuallyAttractedTo(otherChar, character);
        }

        public override string GetDescriptionScript() {
            return "sexually compatible with " + OtherLink.GetDescriptionScript();
        }
    }
}
