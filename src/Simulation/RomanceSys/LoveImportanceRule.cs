/*
 * Adds one to a character's importance when the player character's Love component names that
 * character as the loved one, and writes the matching reason. Both methods repeat the same check,
 * so the modifier and its explanation always appear together.
 */
using Telmetra.StarDynasties.Engine.Evaluator.Importance;
using Telmetra.StarDynasties.Engine.RomanceSys;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.RomanceSys
{
	class LoveImportanceRule : IImportanceRule
	{
		private readonly Game Game;


		public LoveImportanceRule(Game game)
		{
			this.Game = game;
		}


		/// <summary>
		/// Returns 0 when there is no player character or no Love component. ignoreUserPreference
		/// is not read.
		/// </summary>
		public int GetModifier(Character character, bool ignoreUserPreference)
		{
			if (Game.PlayerCharacter != null)
				{
					var love = Game.PlayerCharacter.Get<Love>();
					if (love != null && love.LovedCharacter == character)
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
					var love = Game.PlayerCharacter.Get<Love>();
					if (love != null && love.LovedCharacter == character)
						{
							text.Append("You love ", character);
						}
				}
		}
	}
}
