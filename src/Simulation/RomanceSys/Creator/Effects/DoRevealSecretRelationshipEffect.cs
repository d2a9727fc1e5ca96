/*
 * Story effect that reveals a secret romance between two linked characters. It finds the romance
 * through the first partner's CharacterRomance component and marks it revealed. Any missing
 * partner, component or romance makes Do a no-op, and so does a romance that is already revealed.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.Creator.Story.Effects;
using Telmetra.StarDynasties.Engine.RomanceSys;

namespace Telmetra.StarDynasties.Engine.Simulation.RomanceSys.Creator.Effects
{
	internal class DoRevealSecretRelationshipEffect : StoryNodeEffect
	{
		private RomanceDom RomanceDom;
		private Link<Character> FirstPartner;
		private Link<Character> SecondPartner;

		public DoRevealSecretRelationshipEffect() : base(null, "Reveals the secret relationship between two characters (if one exists)")
		{
			AddFixedChild(FirstPartner = new Link<Character>("First Partner", false));
			AddFixedChild(SecondPartner = new Link<Character>("Second Partner", false));
		}

		protected override void OnRefsUpdated()
		{
			base.OnRefsUpdated();
			// Game can be null, leaving RomanceDom null.
			RomanceDom = Game?.Domains.Get<RomanceDom>();
		}

		public override void Do(EventUpdate update, Decision decision)
		{
			Character firstPartner = FirstPartner.Get();
			if (firstPartner == null)
				return;
			Character secondPartner = SecondPartner.Get();
			if (secondPartner == null)
				return;
			// The romance is found only from the first partner's side, so the order of the links
			// decides where the lookup starts.
			CharacterRomance characterRomance = firstPartner.Get<CharacterRomance>();
			if (characterRomance == null)
				return;
			IllicitRomance romance = characterRomance.GetRomanceWith(secondPartner);
			if (romance == null)
				return;
			// A romance that is already revealed is left alone, so Revealed runs at most once per
			// call chain.
			if (romance.IsRevealed)
				return;
			// Null is passed as the Revealed argument on this path.
			romance.Revealed(null);
		}

		public override string GetDescriptionScript()
		{
			// The sentence is built from both links' description scripts.
			return "The romance between " + FirstPartner.GetDescriptionScript() + " and " + SecondPartner.GetDescriptionScript() + " (if any) is revealed";
		}
	}
}
