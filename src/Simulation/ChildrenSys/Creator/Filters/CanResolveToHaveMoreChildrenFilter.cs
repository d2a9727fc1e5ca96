/*
 * Story filter that passes characters accepted by ChildrenDom.CanResolveToHaveMoreChildren. This
 * is the same check DoResolveToHaveAnotherChildEffect makes, so stories can pick only characters
 * for whom that effect will act.
 */
using Telmetra.StarDynasties.Engine.ChildrenSys;
using Telmetra.StarDynasties.Engine.Creator.Story.Context.Elements;
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;

namespace Telmetra.StarDynasties.Engine.Simulation.ChildrenSys.Creator.Filters
{
	class CanResolveToHaveMoreChildrenFilter : Filter<Character>
	{
		ChildrenDom ChildrenDom;

		protected override void OnRefsUpdated()
		{
			base.OnRefsUpdated();
			ChildrenDom = Game?.Domains.Get<ChildrenDom>();
		}

		public override bool PassesFilter(Character character) => ChildrenDom.CanResolveToHaveMoreChildren(character);

		public override string GetDescriptionScript() => "able to have more children with spouse";
	}
}
