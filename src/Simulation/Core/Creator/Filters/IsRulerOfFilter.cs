/*
 * Passes characters who rule the linked star system, whether as its legal ruler or as its acting
 * ruler.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;

namespace Telmetra.StarDynasties.Engine.Simulation.Core.Creator.Filters {
    internal class IsRulerOfFilter : FilterOnRelationship<Character, StarSystem> {
        public IsRulerOfFilter() : base("System") { }

        public override bool PassesFilter(Character character) {
            StarSystem starSystem = OtherLink.Get();

            // Matching either role is enough, so a regent-style acting ruler passes as well.
            return starSystem != null && (starSystem.GetLegalRuler() == character || starSystem.GetActingRuler() == character);
        }

        public override string GetDescriptionScript() {
            // With no linked system the description is null, not a phrase.
            return OtherLink.HasValue ? "the ruler of " + OtherLink.GetDescriptionScript() : null;
        }
    }
}
