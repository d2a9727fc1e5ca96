/*
 * Story effect that moves a character into a target house and may name a character to blame. The
 * constructor creates the three links as fixed children. OnRefsUpdated caches the politics domain
 * that Do uses.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Effects;
using Telmetra.StarDynasties.Engine.Creator.Story.Context;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Creator
{
	class DoChangeHouseEffect : StoryNodeEffect
	{
		private readonly Link<Character> CharacterLink;
		private readonly Link<House> TargetHouseLink;
		private readonly Link<Character> BlamedCharacterLink;
		private PoliticsDom PoliticsDom;

		public DoChangeHouseEffect()
			: base(null, null)
		{
			AddFixedChild(CharacterLink = new Link<Character>(null));
			AddFixedChild(TargetHouseLink = new Link<House>("Target House"));
			// canBeEmpty lets a story leave the blamed character unset.
			AddFixedChild(BlamedCharacterLink = new Link<Character>("Blamed Character", canBeEmpty: true));
		}

		protected override void OnRefsUpdated()
		{
			base.OnRefsUpdated();
			PoliticsDom = Game == null ? null : Game.Domains.Get<PoliticsDom>();
		}

		public override void Do(EventUpdate update, Decision decision)
		{
			var character = CharacterLink.Get();
			var house = TargetHouseLink.Get();

			// Do repeats the CanChangeHouse check, so a move that is not allowed when the effect
			// runs does nothing and raises no error.
			if (PoliticsDom.House.CanChangeHouse(character, house))
				PoliticsDom.House.ChangeHouse(character, house, BlamedCharacterLink.Get());
		}

		public override string GetDescriptionScript()
		{
			// The blamed character does not appear in the description text.
			return Parameters.Format("Prediction.Effect.ChangeHouse", "Character", CharacterLink.GetDescriptionScript(),
				"TargetHouse", TargetHouseLink.GetDescriptionScript());
		}
	}
}
