/*
 * Relationship filter that passes a character who can conceive with the character in OtherLink
 * right now, as ChildrenDom.CanBecomePregnantWith decides. DoPregnancyStartEffect uses the same
 * check.
 */
using Telmetra.StarDynasties.Engine.ChildrenSys;
using Telmetra.StarDynasties.Engine.Creator.Story.Context.Elements;
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;

namespace Telmetra.StarDynasties.Engine.Simulation.ChildrenSys.Creator.Filters
{
	class CanBecomePregnantWithFilter : FilterOnRelationship<Character,Character>
	{
		ChildrenDom ChildrenDom;

		public CanBecomePregnantWithFilter() : base()
		{
			HelpInfo = "Is it possible for this character to conceive a child with the other character right now?";
		}
		
		protected override void OnRefsUpdated()
		{
			base.OnRefsUpdated();
			ChildrenDom = Game?.Domains.Get<ChildrenDom>();
		}

		/// <summary>
		/// OtherLink is read again on every call, so the result follows whoever the link resolves
		/// to at that moment.
		/// </summary>
		public override bool PassesFilter(Character character) => ChildrenDom.CanBecomePregnantWith(
			character, OtherLink.Get());

		public override string GetDescriptionScript() =>
			"able to bear a child with " + OtherLink.GetDescriptionScript();
	}
}
