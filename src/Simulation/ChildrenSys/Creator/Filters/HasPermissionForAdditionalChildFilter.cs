/*
 * Story filter that passes characters who hold their house head's permission for an additional
 * child, as ChildrenDom.HasHeadPermissionForAdditionalChild decides.
 */
using Telmetra.StarDynasties.Engine.ChildrenSys;
using Telmetra.StarDynasties.Engine.Creator.Story.Context.Elements;
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;

namespace Telmetra.StarDynasties.Engine.Simulation.ChildrenSys.Creator.Filters
{
	class HasPermissionForAdditionalChildFilter : Filter<Character>
	{
		ChildrenDom ChildrenDom;

		protected override void OnRefsUpdated()
		{
			ChildrenDom = Game?.Domains.Get<ChildrenDom>();
		}

		/// <summary>
		/// RevokeNextChildPermit.CanNextChildPermitBeRevoked requires this same permission before
		/// anything can be revoked.
		/// </summary>
		public override bool PassesFilter(Character character) => 
			ChildrenDom.HasHeadPermissionForAdditionalChild(character);

		public override string GetDescriptionScript() => "permitted to have another child";
	}
}
