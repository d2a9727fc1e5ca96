/*
 * Story-creator derivation that maps a character to its spouse through the personal domain. The
 * domain is looked up again each time references update and cleared when no game is set.
 */
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Creator.Story.Context.Elements;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Personal;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Simulation.Personal.Creator
{
	internal class SpouseOf : Derivation<Character, Character>
	{
		private PersonalDom PersonalDom;

		protected override void OnRefsUpdated()
		{
			base.OnRefsUpdated();
			if (Game == null)
			{
				PersonalDom = null;
			}
			else
			{
				PersonalDom = Game.Domains.Get<PersonalDom>();
			}
		}

		protected override void Derive(Character character)
		{
			// GetSpouse's result is handed to AddDerived unchanged, with no null check here.
			AddDerived(PersonalDom.GetSpouse(character));
		}

		protected override string GetLogicalMultiplesScriptPrefix()
		{
			return "the spouses of ";
		}
	}
}
