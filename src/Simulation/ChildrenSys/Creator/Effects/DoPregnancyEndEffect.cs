/*
 * Story effect that ends the linked character's pregnancy. It does nothing when the link is empty,
 * the character has no PregnancyComponent, or they are not pregnant.
 */
using Telmetra.StarDynasties.Engine.ChildrenSys;
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.Creator.Story.Context.Elements;
using Telmetra.StarDynasties.Engine.Creator.Story.Effects;

namespace Telmetra.StarDynasties.Engine.Simulation.ChildrenSys.Creator.Effects
{
	class DoPregnancyEndEffect : StoryNodeEffect
	{
		readonly Link<Character> CharacterLink;

		public DoPregnancyEndEffect() : base()
		{
			HelpInfo = "Ends the pregnancy - this is not shown to the player in an update";
			AddFixedChild(CharacterLink = new Link<Character>());
		}

		public override void Do(EventUpdate update, Decision decision)
		{
			var character = CharacterLink.Get();
			if (character == null) return;
			
			var pregnancyComponent = character.Get<PregnancyComponent>();
			if (pregnancyComponent == null) return;

			// EndPregnancy is reached only for a pregnant character, so repeating the effect or
			// aiming it at someone not pregnant changes nothing.
			if (pregnancyComponent.IsPregnant())
			{
				pregnancyComponent.EndPregnancy();
			}
		}

		public override string GetDescriptionScript() =>
			CharacterLink.HasValue ? CharacterLink.GetDescriptionScript() + "'s pregnancy ends" : null;
	}
}
