/*
 * Story effect that hands the linked character to RevokeNextChildPermit.RevokeByHead. That method
 * rechecks CanNextChildPermitBeRevoked and does nothing if the check fails. Otherwise it removes
 * the permit, opens an update naming head, character and spouse, and gives both spouses a
 * lost-permit emotion blamed on the head.
 */
using Telmetra.StarDynasties.Engine.ChildrenSys;
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.Creator.Story.Context.Elements;
using Telmetra.StarDynasties.Engine.Creator.Story.Effects;

namespace Telmetra.StarDynasties.Engine.Simulation.ChildrenSys.Creator.Effects
{
	/// <summary>
	/// Story effect to revoke the given character's permission to have another child
	/// with their spouse. Fails if not possible.
	/// </summary>
	class DoRevokeNextChildPermitEffect : StoryNodeEffect
	{
		ChildrenDom ChildrenDom;
		Link<Character> CharacterLink;

		public DoRevokeNextChildPermitEffect() : base()
		{
			HelpInfo = "The given character's permission to have another child is revoked by their house's head";
			AddFixedChild(CharacterLink = new Link<Character>("Character"));
		}
		
		protected override void OnRefsUpdated()
		{
			base.OnRefsUpdated();
			ChildrenDom = Game?.Domains.Get<ChildrenDom>();
		}

		public override void Do(EventUpdate update, Decision decision)
		{
			var character = CharacterLink.Get();
			if (character != null)
			{
				// Only null is filtered here; every other eligibility rule is left to
				// RevokeByHead.
				ChildrenDom.RevokeNextChildPermit.RevokeByHead(character);
			}
		}

		public override string GetDescriptionScript() =>
			CharacterLink.HasValue ? CharacterLink.GetDescriptionScript() + "'s permission to have a child is revoked by their house's head" : null;
	}
}
