/*
 * Raises a character's importance by 1 when they stand in the player house's home system and their
 * own house lists them among its sent ambassadors. AppendReason applies the same test to explain
 * that bonus.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.Diplomacy
{
	using System.Linq;
	using Core;
	using Evaluator.Importance;
	using Telmetra.StarDynasties.Engine.DiplomacySys;
	using Roles;
	using Text;

	internal class DiplomatImportanceRule : IImportanceRule
	{
		private readonly Game Game;

		public DiplomatImportanceRule(Game game)
		{
			this.Game = game;
		}

		public int GetModifier(Character character, bool ignoreUserPreference)
		{
			if (Game.PlayerHouse == null)
			{
				return 0;
			}

			if (character.Location == Game.PlayerHouse.HomeSystem)
			{
				var diplomacy = character.House.Get<HouseDiplomacy>();
				if (diplomacy != null && diplomacy.SentAmbassadors.Contains(character))
				{
					return 1;
				}
			}
			return 0;
		}

		/// <summary>
		/// Keep this condition the same as in GetModifier, or the reason text would appear without
		/// the bonus, or the bonus without its reason.
		/// </summary>
		public void AppendReason(LazyText text, Character character)
		{
			if (Game.PlayerHouse == null)
			{
				return;
			}

			if (character.Location == Game.PlayerHouse.HomeSystem)
			{
				var diplomacy = character.House.Get<HouseDiplomacy>();
				if (diplomacy != null && diplomacy.SentAmbassadors.Contains(character))
				{
					text.Append(@"Is a diplomat sent to your court");
				}
			}
		}
	}
}
