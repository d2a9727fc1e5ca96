using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.Creator.Story.Context.Elements;
using Telmetra.StarDynasties.Engine.Simulation.Inheritance.Components;

namespace Telmetra.StarDynasties.Engine.Simulation.Inheritance.Creator
{
	/// <summary>
	/// Derives all houses that will go to a give character's rule, based on natural inheritance.
	/// So lets say we have a Duke and a three Barons.  The houses of the three barons would appear in the
	/// derivation for the duke.  The logical target of the derivation would be the character, so we desire to
	/// call:
	///   character.RulingHouseWhereHeirList
	/// </summary>
	class HousesInInheritanceOfDerivation : Derivation<House, Character>
	{
		protected override void Derive(Character character)
		{
			var inheritance = character.Get<CharacterInheritance>();
			if (inheritance != null)
			{
				AddDerived(inheritance.RulingHouseWhereHeirList);
			}
		}
		protected override string GetLogicalMultiplesScriptPrefix()
		{
			return "the houses that will be inherited by ";
		}
	}
}
