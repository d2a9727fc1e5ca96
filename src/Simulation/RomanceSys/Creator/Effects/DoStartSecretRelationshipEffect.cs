/*
 * Story effect that starts a secret romance between two linked characters through the romance
 * domain. The domain is fetched when references update, so Game must be set by then for Do to have
 * a domain to call.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.Creator.Story.Effects;
using Telmetra.StarDynasties.Engine.RomanceSys;

namespace Telmetra.StarDynasties.Engine.Simulation.RomanceSys.Creator.Effects
{
	internal class DoStartSecretRelationshipEffect : StoryNodeEffect
	{
		private RomanceDom RomanceDom;
		private Link<Character> CharacterLink;
		private Link<Character> OtherCharacterLink;

		public DoStartSecretRelationshipEffect() : base(null, "Starts a secret relationship between two characters")
		{
			AddFixedChild(CharacterLink = new Link<Character>("Character", false));
			AddFixedChild(OtherCharacterLink = new Link<Character>("Other Character", false));
		}

		protected override void OnRefsUpdated()
		{
			base.OnRefsUpdated();
			// With no Game the field stays null.
			RomanceDom = Game?.Domains.Get<RomanceDom>();
		}

		public override void Do(EventUpdate update, Decision decision)
		{
			// Both characters go straight to StartRomance without null checks of their own.
			Character character = CharacterLink.Get();
			Character otherCharacter = OtherCharacterLink.Get();

			RomanceDom.StartRomance(character, otherCharacter);
		}

		public override string GetDescriptionScript()
		{
			// The sentence is built from each link's description script.
			return CharacterLink.GetDescriptionScript() + " and " + OtherCharacterLink.GetDescriptionScript() + " start a secret relationship";
		}
	}
}
