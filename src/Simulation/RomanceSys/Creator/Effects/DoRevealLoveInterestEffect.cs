/*
 * Story effect that reveals a linked character's love interest, if there is one. It does nothing
 * when the link is empty or the character has no Love component.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.Creator.Story.Effects;
using Telmetra.StarDynasties.Engine.RomanceSys;

namespace Telmetra.StarDynasties.Engine.Simulation.RomanceSys.Creator.Effects
{
	internal class DoRevealLoveInterestEffect : StoryNodeEffect
	{
		private Link<Character> CharacterLink;

		public DoRevealLoveInterestEffect() : base(null, "Reveals the love interest of this character, if they have one")
		{
			// The link is created with no display name.
			AddFixedChild(CharacterLink = new Link<Character>((string)null, false));
		}

		public override void Do(EventUpdate update, Decision decision)
		{
			Character character = CharacterLink.Get();
			if (character == null)
				return;
			Love love = character.Get<Love>();
			if (love == null)
				return;
			// Any case with no love interest is left to Love.RevealLoveInterest.
			love.RevealLoveInterest();
		}

		public override string GetDescriptionScript()
		{
			// The text uses the value returned by CharacterLink.Get, not the link's description
			// script as the other effects do.
			return "Reveal " + CharacterLink.Get() + "'s love interest (if any)";
		}
	}
}
