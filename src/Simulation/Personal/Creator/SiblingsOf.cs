/*
 * Story-creator derivation that maps a character to its siblings through the personal domain. The
 * domain is re-resolved after the base class handles each reference update, and the plural
 * description prefix is "the siblings of ".
 */
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Creator.Story.Context.Elements;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Personal;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Simulation.Personal.Creator
{
	internal class SiblingsOf : Derivation<Character, Character>
	{
		private PersonalDom PersonalDom;

		protected override void OnRefsUpdated()
		{
			base.OnRefsUpdated();
			PersonalDom = Game == null ? null : Game.Domains.Get<PersonalDom>();
		}

		protected override void Derive(Character character)
		{
			// The siblings come back as a pooled list, and the using block disposes it right after
			// AddDerived returns.
			using (var pooledList = PersonalDom.GetSiblings(character))
			{
				AddDerived(pooledList);
			}
		}

		protected override string GetLogicalMultiplesScriptPrefix()
		{
			return "the siblings of ";
		}
	}
}
