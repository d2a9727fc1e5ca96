/*
 * Produces player suggestions about diplomacy. When the player has a house, it counts the members
 * in that house's diplomacy role whom DiplomacyDom accepts as ambassadors, and it adds one
 * suggestion once that count reaches two. The domains are looked up once in the constructor and
 * reused on each call.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.Diplomacy
{
	using System.Collections.Generic;
	using Core;
	using Telmetra.StarDynasties.Engine.DiplomacySys;
	using Telmetra.StarDynasties.Engine.Memory.Collections;
	using Roles;
	using Engine.Suggestions;
	using Text;

	internal class DiplomacySuggestionGenerator : ISuggestionGenerator
	{
		private readonly Game Game;
		private readonly RolesDom RolesDom;
		private readonly DiplomacyDom DiplomacyDom;

		public DiplomacySuggestionGenerator(Game game)
		{
			this.Game = game;
			this.RolesDom = this.Game.Domains.Get<RolesDom>();
			DiplomacyDom = game.Domains.Get<DiplomacyDom>();
		}

		IEnumerable<IPlayerSuggestion> ISuggestionGenerator.GetSuggestions()
		{
			var suggestions = new List<IPlayerSuggestion>();

			// Suggest sending ambassadors when at least two diplomacy team members could serve as one
			if (Game.PlayerHouse != null)
			{
				var diplomatsAvailableCount = 0;
				// The role list is disposed at the end of the using block, so the count is taken
				// inside it and only the integer is kept afterwards.
				using (var charsInDiplomacyRole = this.RolesDom.GetHouseMembersInRole(Game.PlayerHouse, HouseRole.Diplomacy))
				{
					for (var i = 0; i < charsInDiplomacyRole.Count; i++)
					{
						if (DiplomacyDom.CanBeAmbassador(charsInDiplomacyRole[i]))
						{
							diplomatsAvailableCount++;
						}
					}
				}

				if (diplomatsAvailableCount >= 2)
				{
					suggestions.Add(
						new SimplePlayerSuggestion(
							Game,
							"stateambassador",
							SuggestionGenerator.IconInfo,
							LazyText.Get(@"You have diplomacy team members that are standing idle and could be sent as ambassadors")));
				}
			}

			// The list is empty when there is no player house or fewer than two eligible
			// diplomats.
			return suggestions;
		}
	}
}
