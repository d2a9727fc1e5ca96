/*
 * Builds a warning suggestion for the player when the player's faction has more direct vassals
 * than the politics domain's vassal limit allows. A new list is returned on each call, and it is
 * empty when the player has no faction or the limit is respected.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Text.Parsing;
using Telmetra.StarDynasties.Engine.Suggestions;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics
{
    class VassalLimitSuggestionGenerator : ISuggestionGenerator
    {
        private Game Game;
        private PoliticsDom PoliticsDom;

        public VassalLimitSuggestionGenerator(Game game)
        {
            this.Game = game;
            this.PoliticsDom = this.Game.Domains.Get<PoliticsDom>();
        }

        public IEnumerable<IPlayerSuggestion> GetSuggestions()
        {
            var list = new List<IPlayerSuggestion>();

            var faction = this.Game.PlayerHouse.GetFaction();
            if (faction != null)
            {
                // Direct vassals are counted as the faction's systems minus one, plus, for a
                // master faction, the other factions in its league. Example: 5 systems and a
                // league of 3 factions give 4 + 2 = 6, so a limit of 5 triggers the warning.
                bool isTooManyVassals = this.PoliticsDom.VassalLimit.GetMaxVassals(faction) < faction.SystemList.Count - 1 + ((faction.IsMasterFaction()) ? faction.League.FactionList.Count - 1 : 0);
                if (isTooManyVassals)
                {
                    list.Add(new SimplePlayerSuggestion(
                        this.Game,
                        "icon_vassals",
                        SuggestionGenerator.IconWarning,
                        LazyText.Get("You have too many direct vassals"),
                        new SuggestedInfo[0]));
                }
            }

            return list;
        }
    }
}
