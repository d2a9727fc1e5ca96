/*
 * Passes a character who is the Father or Mother of the linked child character. A null child
 * fails.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;

namespace Telmetra.StarDynasties.Engine.Simulation.Core.Creator.Filters
{
    class IsParentOfFilter : FilterOnRelationship<Character, Character>
    {
        public IsParentOfFilter() : base("Child")
        {
        }

        public override bool PassesFilter(Character character)
        {
            var other = OtherLink.Get();
            return other != null && (other.Father == character || other.Mother == character);
        }

        public override string GetDescriptionScript()
        {
            return Parameters.Format("Prediction.Filter.IsParentOf", "Other", OtherLink.GetDescriptionScript());
        }
    }
}
