/*
 * Story effect that makes the linked character resolve to have another child. It first checks
 * ChildrenDom.CanResolveToHaveMoreChildren and then calls
 * PermitEventLogic.ResolveToHaveMoreChildren. An empty link or a failed check does nothing. The
 * domain is cached in OnRefsUpdated.
 */
using Telmetra.StarDynasties.Engine.ChildrenSys;
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.Creator.Story.Context.Elements;
using Telmetra.StarDynasties.Engine.Creator.Story.Effects;

namespace Telmetra.StarDynasties.Engine.Simulation.ChildrenSys.Creator.Effects
{
	/// <summary>
	/// Effect to resolve the given current head to have another child with their spouse.
	/// </summary>
	class DoResolveToHaveAnotherChildEffect : StoryNodeEffect
	{
		readonly Link<Character> CharacterLink;
		ChildrenDom ChildrenDom;

		public DoResolveToHaveAnotherChildEffect() : base()
		{
			HelpInfo = "The given current head resolves to have another child with their spouse";
			AddFixedChild(CharacterLink = new Link<Character>());
		}
		
		protected override void OnRefsUpdated()
		{
			base.OnRefsUpdated();
			ChildrenDom = Game?.Domains.Get<ChildrenDom>();
		}

		public override void Do(EventUpdate update, Decision decision)
		{
			var character = CharacterLink.Get();
			// Because the check sits inside the effect, it acts only on eligible characters even
			// when the story has no matching filter. CanResolveToHaveMoreChildrenFilter exposes
			// the same check.
			if (character != null && ChildrenDom.CanResolveToHaveMoreChildren(character))
				ChildrenDom.PermitEventLogic.ResolveToHaveMoreChildren(character);
		}

		public override string GetDescriptionScript() =>
			CharacterLink.HasValue ? CharacterLink.GetDescriptionScript() + " resolves to have another child with their spouse" : null;
	}
}
