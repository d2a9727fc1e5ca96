/*
 * Lets the first eligible member house of the fleet issue a call to arms, preferring a league call
 * for an archon house and otherwise a faction call. The scan runs again only while the issued call
 * returns true.
 */
using log4net;

namespace Telmetra.StarDynasties.Engine.Simulation.Combat.Logic {
    internal class AllyCallToArms {
        private readonly Game Game;
        private readonly FactionCallToArms FactionCallToArms;
        private readonly LeagueCallToArms LeagueCallToArms;

        public AllyCallToArms(Game game){
            Game = game;
            FactionCallToArms = new FactionCallToArms(Game);
            LeagueCallToArms = new LeagueCallToArms(Game);
        }

        public void CallToArmsToAllySubjects(CombatPlanForSide plan){
            var rescan = true;
            while (rescan)
            {
                rescan = false;
                foreach (var house in plan.Fleet.MemberHouseList)
                {
                    if (house.IsArchon())
                    {
                        if (house == plan.House || plan.House.IsLeading())
                        {
                            // For an archon house that qualifies for a league call, failing
                            // CanIssue skips that house completely, so its faction call is never
                            // tried.
                            if (!LeagueCallToArms.CanIssue(house.GetLeague(), plan))
                            {
                                continue;
                            }
                            // At most one call is issued per pass. If no house can issue, rescan
                            // stays false and the loop ends.
                            rescan = LeagueCallToArms.Do(house, plan);
                            break;
                        }
                    }
                    if (FactionCallToArms.CanIssue(house.GetFaction(), plan))
                    {
                        rescan = FactionCallToArms.Do(house, plan);
                        break;
                    }
                }
            }
        }
    }
}
