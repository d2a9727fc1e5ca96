/*
 * Story effect that starts a pregnancy for the linked mother by the linked father. It does this
 * only when both links resolve and ChildrenDom.CanBecomePregnantWith accepts the pair; otherwise
 * it does nothing.
 */
using Telmetra.StarDynasties.Engine.ChildrenSys;
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.Creator.Story.Context.Elements;
using Telmetra.StarDynasties.Engine.Creator.Story.Effects;

namespace Telmetra.StarDynasties.Engine.Simulation.ChildrenSys.Creator.Effects
{
	class DoPregnancyStartEffect : StoryNodeEffect
	{
		readonly Link<Character> MotherLink;
		readonly Link<Character> FatherLink;
		ChildrenDom ChildrenDom;

		protected override void OnRefsUpdated()
		{
			base.OnRefsUpdated();
			ChildrenDom = Game?.Domains.Get<ChildrenDom>();
		}

		public DoPregnancyStartEffect() : base()
		{
			AddFixedChild(MotherLink = new Link<Character>("Mother"));
			AddFixedChild(FatherLink = new Link<Character>("Father"));
		}

		public override void Do(EventUpdate update, Decision decision)
		{
			var mother = MotherLink.Get();
			if (mother == null) return;
			
			var father = FatherLink.Get();
			if (father == null) return;

			// The domain check runs before the mother's PregnancyComponent is touched, so
			// StartPregnancy is only reached for pairs the domain allows.
			if (ChildrenDom.CanBecomePregnantWith(mother, father))
			{
				mother.Get<PregnancyComponent>().StartPregnancy(mother, father);
			}
		}

		public override string GetDescriptionScript()
		{
			// Both links must be set; with either missing the description is null rather than half
			// a sentence.
			return MotherLink.HasValue && FatherLink.HasValue
				? MotherLink.GetDescriptionScript() + " becomes pregnant with "+FatherLink.GetDescriptionScript()+"'s child"
				: null;
		}
	}
}
