/*
 * Story filter that passes only characters whose own PregnancyComponent reports a pregnancy; a
 * null character or a missing component gives false.
 */
using Telmetra.StarDynasties.Engine.ChildrenSys;
using Telmetra.StarDynasties.Engine.Creator.Story.Context.Elements;
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;

namespace Telmetra.StarDynasties.Engine.Simulation.ChildrenSys.Creator.Filters
{
    class IsPregnantFilter : Filter<Character>
    {
        public override bool PassesFilter(Character character) => character?.Get<PregnancyComponent>()?.IsPregnant() ?? false;

        public override string GetDescriptionScript()
        {
		    return "pregnant";
	    }
    }
}
