/*
 * Passes star systems that lie inside the territory of the linked house. Membership is answered by
 * the core domain's traversal, which is cached whenever references are refreshed.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;

namespace Telmetra.StarDynasties.Engine.Simulation.Core.Creator.Filters {
    internal class IsMemberOfDomainOf : FilterOnRelationship<StarSystem, House> {
        private CoreDom CoreDom;

        protected override void OnRefsUpdated() {
            CoreDom = Game?.Domains.Get<CoreDom>();
        }

        public IsMemberOfDomainOf() : base(null) {
            HelpInfo = "Is this system contained within the domain (territory) of the given house?";
        }

        public override bool PassesFilter(StarSystem starSystem) {
            House otherHouse = OtherLink.Get();
            // An empty house link fails. The traversal takes the house first and the system
            // second.
            return otherHouse != null && CoreDom.Traversal.IsMemberOfDomainOf(otherHouse, starSystem);
        }

        public override string GetDescriptionScript() {
            return "contained in " + OtherLink.GetDescriptionScript() + "'s territory";
        }
    }
}
