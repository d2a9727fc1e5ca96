/*
 * Story effect that makes the linked character fall in love with the linked love interest. Both
 * links are fixed children named in the editor. Do stops quietly when either character or the
 * character's Love component is missing.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.Creator.Story.Effects;
using Telmetra.StarDynasties.Engine.RomanceSys;

namespace Telmetra.StarDynasties.Engine.Simulation.RomanceSys.Creator.Effects
{
	internal class DoFallInLoveEffect : StoryNodeEffect
	{
		private Link<Character> CharacterLink;
		private Link<Character> LoveInterestLink;

		public DoFallInLoveEffect() : base(null, null)
		{
			// Both links are registered as fixed children, so the editor always shows the two
			// slots.
			AddFixedChild(CharacterLink = new Link<Character>("Character", false));
			AddFixedChild(LoveInterestLink = new Link<Character>("Love Interest", false));
		}

		public override void Do(EventUpdate update, Decision decision)
		{
			Character character = CharacterLink.Get();
			if (character == null)
				return;
			Character loveInterest = LoveInterestLink.Get();
			if (loveInterest == null)
				return;
			Love love = character.Get<Love>();
			if (love == null)
				return;
			// The second argument is false on this path; its meaning lives in Love.FallInLove.
			love.FallInLove(loveInterest, false);
		}

		public override string GetDescriptionScript()
		{
			// The editor text is built from each link's own description script.
			return CharacterLink.GetDescriptionScript() + " falls in love with " + LoveInterestLink.GetDescriptionScript();
		}
	}
}
