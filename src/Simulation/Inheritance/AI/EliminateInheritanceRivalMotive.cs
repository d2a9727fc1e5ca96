/*
 * Decides whether a character has an inheritance reason to eliminate a target. There are two
 * cases. In the first, the target is the natural heir of the character's father or mother, and
 * that parent is legal; the father is checked first. In the second, the target is the natural heir
 * of the character's spouse, the spouse is a head, and the target is not one of the character's
 * own children.
 */
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.MurderSys.AI;
using Telmetra.StarDynasties.Engine.Inheritance;

namespace Telmetra.StarDynasties.Engine.Simulation.Inheritance.AI
{
	internal class EliminateInheritanceRivalMotive : IEliminationMotiveTester
	{
		private readonly PersonalDom Personal;
		private readonly InheritanceDom InheritanceDom;

		public EliminateInheritanceRivalMotive(Game game)
		{
			InheritanceDom = game.Domains.Get<InheritanceDom>();
			this.Personal = game.Domains.Get<PersonalDom>();
		}

		public bool HasEliminationMotive(Character character, Character targetCharacter)
		{
			if ((character.Father != null && character.Father.IsLegal() && InheritanceDom.IdentifyNaturalHeir(character.Father, null) == targetCharacter)
				|| (character.Mother != null && character.Mother.IsLegal() && InheritanceDom.IdentifyNaturalHeir(character.Mother, null) == targetCharacter))
			{
				return true;
			}

			Character spouse = Personal.GetSpouse(character);
			if (spouse != null)
			{
				var spousesHeir = InheritanceDom.IdentifyNaturalHeir(spouse, null);
				// The spouse rule needs all three conditions at once. A spouse's heir who is also
				// the character's own child therefore never counts as a motive.
				if (spouse.IsHead() && spousesHeir == targetCharacter
					&& !character.ChildList.Contains(targetCharacter))
				{
					return true;
				}
			}

            return false;
		}
	}
}
