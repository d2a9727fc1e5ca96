/*
 * Runs the combat map integrity checks for every enabled faction and league, and only when the
 * report is at the Good integrity level. Each check writes into the same report that is passed in.
 */
using Telmetra.StarDynasties.Engine.Diagnostics;
using Telmetra.StarDynasties.Engine.Simulation.Combat.AI;
using Telmetra.StarDynasties.Engine.Simulation.Combat.Components;

namespace Telmetra.StarDynasties.Engine.Simulation.Combat
{
    class CombatIntegrityChecker : IIntegrityChecker
    {
        readonly Game Game;

        public CombatIntegrityChecker(Game game)
        {
            Game = game;
        }

        public void IntegrityCheck(IntegrityReport report)
        {
            // At any level other than Good this method does nothing.
            if (report.IntegrityLevel == IntegrityLevel.Good)
            {
                var factionList = Game.Galaxy.FactionList;
                for (int i = 0; i < factionList.Count; i++)
                {
                    // Disabled factions and leagues are skipped, so their combat maps are not
                    // checked.
                    if (factionList[i].IsEnabled)
                    {
                        factionList[i].Get<FactionCombatMap>().IntegrityCheck(report);
                    }
                }
                var leagueList = Game.Galaxy.LeagueList;
                for (int i = 0; i < leagueList.Count; i++)
                {
                    if (leagueList[i].IsEnabled)
                    {
                        leagueList[i].Get<LeagueCombatMap>().IntegrityCheck(report);
                    }
                }
            }
        }
    }
}
