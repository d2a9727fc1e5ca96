/*
 * Creates a league around a faction and empties leagues by detaching their factions.
 * CreateNewLeague moves the faction into a fresh league, makes it master and names the league
 * after it. It then hands any league the faction left to DisbandLeagueIfNoVassals and, on request,
 * records a narrative update with emotions for both sets of archons.
 */
using System.Linq;
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.OpinionSys;
using Telmetra.StarDynasties.Engine.Simulation.Core;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Scripts
{
    class LeagueManagement
    {
        public bool IsEnabled { get { return true; } }
        private Game Game;
        private CoreDom CoreDom;
        private EmotionDom EmotionDom;

        public LeagueManagement(Game game)
        {
            Game = game;
            CoreDom = Game.Domains.Get<CoreDom>();
            EmotionDom = Game.Domains.Get<EmotionDom>();
        }

        internal League CreateNewLeague(Faction masterFaction, Character blamedCharacter = null, bool doUpdate = false)
        {
            // Read before the faction is moved, so it still names the leader as they stood when
            // the league was made.
            var oldArchon = masterFaction.GetCurrentLeader();
            // Captured before ChangeLeagueOfFaction, while it still refers to the league being
            // left.
            var oldLeague = masterFaction.League;
            var newLeague = CoreDom.NodeChanges.CreateLeague();

            CoreDom.EdgeChanges.ChangeLeagueOfFaction(masterFaction, newLeague, true);
            // SetMasterFaction receives only the faction, so it runs after the faction has joined
            // the new league.
            CoreDom.EdgeChanges.SetMasterFaction(masterFaction);
            newLeague.SetName(masterFaction.GetName());

            // Null when the faction had no league, so there is nothing to check for disbanding.
            if (oldLeague != null)
            {
                DisbandLeagueIfNoVassals(oldLeague);
            }

            // doUpdate defaults to false, so callers get a silent change unless they ask for the
            // update.
            if (doUpdate)
            {
                var update = Game.Events.OpenUpdate("Politics.NewLeagueUpdate", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);

                update.SetLocation(masterFaction.CapitalSystem, null);
                update.AddRelatedCharacter(oldArchon, MinimumImportance.High, "Archon");
                update.SetParameter("League", newLeague);

                EmotionDom.AddEventEmotion(update, "Politics.BecomeArchonEmotion", newLeague.GetArchons(), ResponsibleParty.Solely(blamedCharacter));

                // Losing-vassal emotions go to the old league's archons only when such a league
                // existed.
                if (oldLeague != null)
                {
                    EmotionDom.AddEventEmotion(update, "Politics.LostVassalEmotion", oldLeague.GetArchons(), ResponsibleParty.Solely(blamedCharacter));
                }

                Game.Events.CloseUpdate(update);
            }

            return newLeague;
        }

        internal void DisbandLeagueIfNoVassals(League league)
        {
        }

        internal void DisbandLeagueIfOneOrNoVassal(League league)
        {
        }

        internal void DisbandLeague(League league)
        {
            // The loop takes the list head afresh on each pass instead of enumerating FactionList,
            // because each ChangeLeagueOfFaction call alters league membership. It stops once
            // FirstOrDefault finds the list empty.
            while (true)
            {
                var firstFaction = league.FactionList.FirstOrDefault();

                if (firstFaction == null)
                {
                    break;
                }

                CoreDom.EdgeChanges.ChangeLeagueOfFaction(firstFaction, null, true);
            }
        }
    }
}
