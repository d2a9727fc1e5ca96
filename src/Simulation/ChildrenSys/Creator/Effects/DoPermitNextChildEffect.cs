/*
 * Story effect through which a house head grants the linked character permission for a next child,
 * and which reports the moral outcomes of that grant. Do acts only when
 * ChildrenDom.CanPermitNextChild accepts the character's current head, then calls
 * PermitEventLogic.HeadGrantsNextChildPermit. Both domain fields are filled in OnRefsUpdated, and
 * Do and GetOutcomes use them afterwards.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.ChildrenSys;
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.Creator.Story.Context.Elements;
using Telmetra.StarDynasties.Engine.Creator.Story.Effects;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Simulation.Morality;

namespace Telmetra.StarDynasties.Engine.Simulation.ChildrenSys.Creator.Effects
{
	class DoPermitNextChildEffect : StoryNodeEffect, IMoralActGenerator
	{
		readonly Link<Character> CharacterLink;
		ChildrenDom ChildrenDom;
		MoralityDom MoralityDom;

		public DoPermitNextChildEffect() : base()
		{
			HelpInfo = "The given character is permitted to have their next child with their spouse by the head of their house";
			AddFixedChild(CharacterLink = new Link<Character>());
		}
		
		protected override void OnRefsUpdated()
		{
			base.OnRefsUpdated();
			ChildrenDom = Game?.Domains.Get<ChildrenDom>();
			MoralityDom = Game?.Domains.Get<MoralityDom>();
		}

		public override void Do(EventUpdate update, Decision decision)
		{
			var character = CharacterLink.Get();
			// The eligibility check comes first, so an ineligible or empty target leaves all state
			// unchanged.
			if (character != null && ChildrenDom.CanPermitNextChild(character.GetCurrentHead(), character))
				ChildrenDom.PermitEventLogic.HeadGrantsNextChildPermit(character);
		}

		public override string GetDescriptionScript() =>
			CharacterLink.HasValue ? CharacterLink.GetDescriptionScript() + " is permitted to have another child by the head of their house" : null;

		public void GetOutcomes(Character actor, List<MoralActOutcome> outcomeList)
		{
			var character = CharacterLink.Get();
			if (character == null) return;
			var currentHead = character.GetCurrentHead();
			// Outcomes are judged only from the acting head's view. For any other actor, or a
			// character with no current head, the list is left as it was.
			if (currentHead == null || currentHead != actor) return;

			outcomeList.AddFromList(MoralityDom.GetOutcomes(ChildrenDom.PermitEventLogic.ChildPermissionFavoritismShaltNot.GetMoralActs(currentHead, character)));
		}
	}
}
