/*
 * A character filter that passes characters for which the IsUnderArrest extension returns true,
 * with the fixed description "under arrest".
 */
using Telmetra.StarDynasties.Engine.Simulation.ArrestDom.Components;
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;

namespace Telmetra.StarDynasties.Engine.Simulation.ArrestDom.Creator.Filters
{
    internal class IsUnderArrestFilter : Filter<Character>
    {
        public override bool PassesFilter(Character character)
        {
            return character.IsUnderArrest();
        }

        public override string GetDescriptionScript()
        {
            return "under arrest";
        }

        public IsUnderArrestFilter() : base(null, null)
        {
        }
    }
}
