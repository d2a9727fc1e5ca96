/*
 * Passes the league that reports itself as the player's league.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;
using Telmetra.StarDynasties.Engine.Data.Entities;

namespace Telmetra.StarDynasties.Engine.Simulation.Core.Creator.Filters {
    internal class IsPlayerLeagueFilter : Filter<League> {
        public override bool PassesFilter(League league) {
            return league.IsPlayerLeague();
        }

        public override string GetDescriptionScript() {
            return "the player's league";
        }
    }
}
