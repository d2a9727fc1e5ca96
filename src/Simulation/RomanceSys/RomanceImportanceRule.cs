/*
 * Adds one to a character's importance when the player character's CharacterRomance reports a
 * romance with that character, and writes the matching reason text. Both methods run the same
 * lookup, so the modifier and its reason appear together.
 */
using Telmetra.StarDynasties.Engine.Evaluator.Importance;
using Telmetra.StarDynasties.Engine.RomanceSys;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.RomanceSys
{
	class RomanceImportanceRule : IImportanceRule
	{
		private readonly Game Game;


		public RomanceImportanceRule(Game game)
		{
			this.Game = game;
		}


		/// <summary>
		/// Returns 0 when there is no player character or no romance component.
		/// ignoreUserPreference is not used.
		/// </summary>
		public int GetModifier(Character character, bool ignoreUserPreference)
		{
			if (Game.PlayerCharacter != null)
				{
					var romance = Game.PlayerCharacter.Get<CharacterRomance>();
					if (romance != null && romance.GetRomanceWith(character) != null)
						{
							return 1;
						}
				}

			return 0;
		}

		public void AppendReason(LazyText text, Character character)
		{
			if (Game.PlayerCharacter != null)
				{
					var romance = Game.PlayerCharacter.Get<CharacterRomance>();
					if (romance != null && romance.GetRomanceWith(character) != null)
						{
							text.Append("In an illicit relationship with you");
						}
				}
		}
	}
}
