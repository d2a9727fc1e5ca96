/*
 * Story filter that passes characters for whom ChildrenDom.IsExpectingChild holds. Its help text
 * covers a pregnant character or the spouse of one. IsPregnantFilter, by contrast, looks only at
 * the character's own PregnancyComponent.
 */
using Telmetra.StarDynasties.Engine.ChildrenSys;
using Telmetra.StarDynasties.Engine.Creator.Story.Context.Elements;
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;

namespace Telmetra.StarDynasties.Engine.Simulation.ChildrenSys.Creator.Filters
{
    class IsExpectingChildFilter : Filter<Character>
    {
	    ChildrenDom ChildrenDom;

        public IsExpectingChildFilter() : base()
        {
	        HelpInfo = "Is this character pregnant, or the spouse of a pregnant character?";
        }
        
        protected override void OnRefsUpdated()
        {
	        base.OnRefsUpdated();
	        ChildrenDom = Game?.Domains.Get<ChildrenDom>();
        }

        public override bool PassesFilter(Character character) => ChildrenDom.IsExpectingChild(character);

        public override string GetDescriptionScript()
        {
		    return "expecting a child";
	    }
    }
}
