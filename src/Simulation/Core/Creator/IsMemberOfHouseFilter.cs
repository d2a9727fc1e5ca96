/*
 * Passes characters who belong to the linked house.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;

namespace Telmetra.StarDynasties.Engine.Simulation.Core.Creator {
    internal class IsMemberOfHouseFilter : FilterOnRelationship<Character, House> {
        /// <summary>
        /// The base constructor takes four arguments, and only the link label "House" is given a
        /// value.
        /// </summary>
        public IsMemberOfHouseFilter() : base(null, null, "House", false) { }

        public override bool PassesFilter(Character character) {
            House otherHouse = OtherLink.Get();
            // A null character or an empty link fails.
            return character != null && otherHouse != null && character.House == otherHouse;
        }

        public override string GetDescriptionScript() {
            // With no linked house the description is null, not a phrase.
            return OtherLink.HasValue ? "a member of " + OtherLink.GetDescriptionScript() : null;
        }
    }
}
