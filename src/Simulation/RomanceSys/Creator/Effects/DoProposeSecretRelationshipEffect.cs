/*
 * Story effect that makes one linked character propose a secret relationship to another by firing
 * the romance domain's suggestion event. The domain is looked up when references update, so it
 * depends on Game being set by then. Without a Game the lookup leaves the field null.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.Creator.Story.Effects;
using Telmetra.StarDynasties.Engine.RomanceSys;

namespace Telmetra.StarDynasties.Engine.Simulation.RomanceSys.Creator.Effects
{
	internal class DoProposeSecretRelationshipEffect : StoryNodeEffect
	{
		private RomanceDom RomanceDom;
		private Link<Character> ProposerLink;
		private Link<Character> TargetCharacterLink;

		public DoProposeSecretRelationshipEffect() : base(null, "The given character proposed a secret relationship to the target character")
		{
			AddFixedChild(ProposerLink = new Link<Character>("Proposer", false));
			AddFixedChild(TargetCharacterLink = new Link<Character>("Target Character", false));
		}

		protected override void OnRefsUpdated()
		{
			base.OnRefsUpdated();
			// Game can be null here, in which case RomanceDom stays null.
			RomanceDom = Game?.Domains.Get<RomanceDom>();
		}

		public override void Do(EventUpdate update, Decision decision)
		{
			// Both characters are passed on unchecked; any null handling rests with
			// SuggestIllicitRomanceEvent.Do.
			Character proposer = ProposerLink.Get();
			Character targetCharacter = TargetCharacterLink.Get();
			RomanceDom.SuggestIllicitRomanceEvent.Do(proposer, targetCharacter);
		}

		public override string GetDescriptionScript()
		{
			// The sentence is built from each link's description script.
			return ProposerLink.GetDescriptionScript() + " proposes a secret relationship to " + TargetCharacterLink.GetDescriptionScript();
		}
	}
}
