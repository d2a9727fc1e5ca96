/*
 * Two nested wrappers on CharacterCore feed a character's alive state and house into
 * MaskedEntityValue, each reading its true value from the source character.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.Core
{
	using Negotiation.Utility;

	partial class CharacterCore
	{
		public class MaskedCharacterIsAlive : MaskedEntityValue<Character, bool>
		{
			#region Constructors

			public MaskedCharacterIsAlive(Character character)
				: base(character)
			{

			}

			#endregion Constructors


			/// <summary>
			/// Alive is taken from the enabled flag, so a disabled character reads as dead.
			/// </summary>
			protected override bool GetRealValue()
			{
				return Source.IsEnabled;
			}
		}

		public class MaskedHouseOfCharacter : MaskedEntityValue<Character, House>
		{
			#region Constructors

			public MaskedHouseOfCharacter(Character character)
				: base(character)
			{

			}

			#endregion Constructors


			protected override House GetRealValue()
			{
				return Source.House;
			}
		}
	}
}
