using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Politics;
using Telmetra.StarDynasties.Engine.RomanceSys;
using Telmetra.StarDynasties.Engine.Simulation.MurderSys.AI;
using Telmetra.StarDynasties.Engine.Simulation.RomanceSys;

namespace Telmetra.StarDynasties.Engine.Simulation.RomanceSys.AI
{
	/// <summary>
	/// Murder-motive test: the target counts as a love rival when someone the character is attached
	/// to approves of the target romantically.
	/// </summary>
	internal class EliminateLoveRivalMotive : IEliminationMotiveTester
	{

		private PersonalDom Personal;
		private RelationshipsDom Relationships;
		private RomanceDom Romance;

		public EliminateLoveRivalMotive(Game game)
		{
			Personal = game.Domains.Get<PersonalDom>();
			Relationships = game.Domains.Get<RelationshipsDom>();
			this.Romance = game.Domains.Get<RomanceDom>();
		}
		/// <summary>
		/// Checks the spouse, then the love interest, then each romantic partner, returning at the
		/// first match. A partner's approval must be strictly positive for the target to count.
		/// </summary>
		public bool HasEliminationMotive(Character character, Character targetCharacter)
		{
			Character spouse = Personal.GetSpouse(character);
			Character targetSpouse = Personal.GetSpouse(targetCharacter);
			if (spouse != null && spouse.IsAlive() && targetCharacter != spouse)
				if (Relationships.GetApprovalTowards(spouse, targetCharacter) > 0) // if characters spouse approves of target
					// then target is a love rival if the spouse loves the target, or if target is in a romantic relation with spouse
					if (spouse.Get<Love>().LovedCharacter == targetCharacter || Romance.AreInVisibleRomanticRelationship(character, spouse, targetCharacter))
						return true;

			// This assumes every character has a Love component. A null would throw here.
			Character interest = character.Get<Love>().LovedCharacter;
			if (interest != null && interest.IsAlive() && targetCharacter != interest)
				if (Relationships.GetApprovalTowards(interest, targetCharacter) > 0) // if characters love interest approves of target
					// then they are a love rival if the interest loves the target, or if target is in a romantic relation with interest, or if the target is the interests spouse
					if (interest.Get<Love>().LovedCharacter == targetCharacter || Romance.AreInVisibleRomanticRelationship(character, interest, targetCharacter) || targetSpouse == interest)
						return true;

			// The partner list is disposable and is released when the using block ends, including
			// on early return.
			using (var romanticPartners = Romance.GetRomanticPartners(character))
				for (int i = 0; i < romanticPartners.Count; i++)
				{
					Character romanceInterest = romanticPartners[i];
					if (targetCharacter != romanceInterest)
						if (Relationships.GetApprovalTowards(romanceInterest, targetCharacter) > 0) // if the interest approves of target
							// then target is a love rival if the interest loves them, or if target is in a romantic relation with interest, or if the target is the interests spouse
							if (romanceInterest.Get<Love>().LovedCharacter == targetCharacter || Romance.AreInVisibleRomanticRelationship(character, romanceInterest, targetCharacter) || targetSpouse == romanceInterest)
								return true;
				}

			return false;
		}
	}
}
