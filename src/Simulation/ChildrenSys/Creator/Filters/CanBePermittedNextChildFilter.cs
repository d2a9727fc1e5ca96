/*
 * Story filter that passes characters whose current head may grant them a next child, as
 * ChildrenDom.CanPermitNextChild decides. The domain is cached in OnRefsUpdated.
 */
using Telmetra.StarDynasties.Engine.ChildrenSys;
using Telmetra.StarDynasties.Engine.Creator.Story.Context.Elements;
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;

namespace Telmetra.StarDynasties.Engine.Simulation.ChildrenSys.Creator.Filters
{
	class CanBePermittedNextChildFilter : Filter<Character>
	{
		ChildrenDom ChildrenDom;

		protected override void OnRefsUpdated()
		{
			base.OnRefsUpdated();
			ChildrenDom = Game?.Domains.Get<ChildrenDom>();
		}

		/// <summary>
		/// The character must be non-null, since GetCurrentHead is called on it directly.
		/// </summary>
		public override bool PassesFilter(Character character) =>
			ChildrenDom.CanPermitNextChild(character.GetCurrentHead(), character);

		public override string GetDescriptionScript() => "eligible to be permitted a next child";
	}
}
