/*
 * Event attached to Character entities on enable. Its arguments hold the character and the
 * previous and new spouse, and the new spouse defaults to null when none is given.
 */
using Telmetra.StarDynasties.Engine.DomainComponentModel;

namespace Telmetra.StarDynasties.Engine.Simulation.Personal
{
	[AttachOnEnable(typeof(Character))]
	internal class CharacterSpouseChangedEvent : EntityEvent<CharacterSpouseChangedEventArgs>
	{
	}

	internal class CharacterSpouseChangedEventArgs
	{
		public readonly Character Character;
		public readonly Character PrevSpouse;
		public readonly Character NewSpouse;

		public CharacterSpouseChangedEventArgs(Character character, Character prevSpouse, Character newSpouse = null)
		{
			Character = character;
			PrevSpouse = prevSpouse;
			NewSpouse = newSpouse;
		}
	}
}
