/*
 * Checks whether a living leader may release a direct vassal house, and carries out that release
 * in one of two forms: a vassal house gets a new faction founded at its home system, or a vassal
 * faction is taken out of its league. Both Do overloads follow the same order. They open an event
 * update, set its location and its two related characters, apply the political change, trigger
 * favour moral acts toward the vassal side, queue a minor gathering and close the update. CanGrant
 * is a separate check, and Do runs none of it itself, so callers are expected to validate first.
 */
using Telmetra.StarDynasties.Engine;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Simulation;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Gatherings;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Components;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Wars.Components;
using Telmetra.StarDynasties.Engine.Simulation.Morality;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Text.Parsing;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Scripts
{
    class GrantIndependence
    {
        private readonly Game Game;
        private readonly PoliticsDom PoliticsDom;
        private readonly CoreDom CoreDom;
        private readonly EmotionDom EmotionDom;
        private readonly GatheringsDom GatheringsDom;

        /// <summary>
        /// Built once in the constructor and shared by both Do overloads, so every grant feeds the
        /// same favour act and moral rule keys.
        /// </summary>
        public readonly MoralActFactory GrantIndependenceFavour;

        public GrantIndependence(Game game)
        {
            this.Game = game;
            this.PoliticsDom = this.Game.Domains.Get<PoliticsDom>();
            this.CoreDom = this.Game.Domains.Get<CoreDom>();
            this.EmotionDom = this.Game.Domains.Get<EmotionDom>();
            this.GatheringsDom = this.Game.Domains.Get<GatheringsDom>();

            this.GrantIndependenceFavour = new SimpleMoralActFactory(this.Game, "Politics.GrantRulerIndependenceFavour", MoralActType.Favour, new MoralRuleFactory(this.Game, "Politics.GrantRulerIndependenceFavourMoralRule", 2));

        }

        /// <summary>
        /// Returns InvalidHide for requests that make no sense to show: null arguments, a dead or
        /// non-leading actor, or the actor's own house. Returns InvalidShow, with a reason, when
        /// the house is real but not a direct vassal or a war blocks the transfer. invalidReason
        /// may be null, and then only the validity is returned.
        /// </summary>
        public VisibleValidity CanGrant(Character actor, House vassalHouse, LazyText invalidReason)
        {
            if (actor == null || vassalHouse == null || !actor.IsLeader() || !actor.IsAlive())
                return VisibleValidity.InvalidHide;

            var masterHouse = actor.House;
            if (masterHouse == vassalHouse)
                return VisibleValidity.InvalidHide;
            if (!this.CoreDom.Traversal.IsMaster(masterHouse, vassalHouse))
            {
                if (invalidReason != null)
                    invalidReason.Append(vassalHouse, " is not a direct vassal of ", actor);
                return VisibleValidity.InvalidShow;
            }
            var masterFaction = masterHouse.GetFaction();
            // A leading vassal house has the war constraint checked against its whole faction,
            // while any other vassal house is checked against its home system only.
            if (vassalHouse.IsLeading())
            {
                if (masterFaction.Get<FactionWars>().IsConstrainedFromTransferring(vassalHouse.GetFaction(), null))
                {
                    if (invalidReason != null)
                        invalidReason.Append(actor, " cannot grant independence to ", vassalHouse.GetFaction(), " because they are related to, or nearby to, an ongoing war");
                    return VisibleValidity.InvalidShow;
                }
            }
            else
            {
                if (masterFaction.Get<FactionWars>().IsConstrainedFromTransferring(vassalHouse.HomeSystem, null))
                {
                    if (invalidReason != null)
                        invalidReason.Append(actor, " cannot grant independence to ", vassalHouse, " because their system is involved in, or nearby to, an ongoing war");
                    return VisibleValidity.InvalidShow;
                }
            }

            return VisibleValidity.Valid;
        }
        /// <summary>
        /// Founds a new faction for the vassal house's home system. The favour acts use the
        /// faction's legal leader as actor, whereas the update names the current leader, and these
        /// may be different characters.
        /// </summary>
        public void Do(Faction faction, House vassalHouse)
        {
            var leader = faction.GetCurrentLeader();
            var currentHead = vassalHouse.GetCurrentHead();

            var update = this.Game.Events.OpenUpdate("Politics.GrantRulerIndependenceUpdate", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
            update.SetLocation(vassalHouse.HomeSystem);
            update.AddRelatedCharacter(leader, MinimumImportance.High, "Leader");
            update.AddRelatedCharacter(currentHead, MinimumImportance.Medium, "Ruler");

            // The new faction is placed in the master faction's league and is passed the master
            // faction's current leader.
            this.PoliticsDom.Faction.CreateNewFaction(vassalHouse.HomeSystem, faction.League, leader);

            this.GrantIndependenceFavour.TriggerMoralActs(update, faction.GetLegalLeader(), currentHead);

            // Queued with the master faction rather than the newly created one.
            // TriggerMinorGathering tests that faction's independence only when the queued call
            // runs.
            this.Game.Events.QueueEvent(
                () => this.TriggerMinorGathering(faction));

            this.Game.Events.CloseUpdate(update);
        }

        /// <summary>
        /// Releases a vassal faction. Each character is read before the league changes, and the
        /// master faction's current leader is treated as both the favour actor and the sole party
        /// responsible for the emotions.
        /// </summary>
        public void Do(Faction masterFaction, Faction vassalFaction)
        {
            var masterLeader = masterFaction.GetCurrentLeader();
            var vassalLeader = vassalFaction.GetCurrentLeader();

            var update = this.Game.Events.OpenUpdate("Politics.GrantRulerIndependenceUpdate", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
            update.SetLocation(vassalFaction.CapitalSystem);
            update.AddRelatedCharacter(masterLeader, MinimumImportance.High, "Leader");
            update.AddRelatedCharacter(vassalLeader, MinimumImportance.Medium, "Ruler");

            // Runs before the league change so that vassalFaction.League still refers to the
            // league being left.
            this.PoliticsDom.League.DisbandLeagueIfOneOrNoVassal(vassalFaction.League);
            this.CoreDom.EdgeChanges.ChangeLeagueOfFaction(vassalFaction, null, true);

            vassalFaction.Get<FactionPolitics>().TrackGrantedIndependence(masterFaction);

            this.EmotionDom.AddEventEmotion(update, "Politics.LostVassalEmotion", masterFaction.LeaderList);
            // Every leader of the master faction gets the loss emotion. Every leader of the freed
            // faction gets the independence emotion, which places full responsibility (weight 1)
            // on the master leader.
            this.EmotionDom.AddEventEmotion(update, "Politics.BecomeIndependentLeaderEmotion", vassalFaction.LeaderList, ResponsibleParty.Solely(masterLeader, 1f));

            this.GrantIndependenceFavour.TriggerMoralActs(update, masterLeader, vassalFaction.GetLegalLeader());

            this.Game.Events.QueueEvent(
                () => this.TriggerMinorGathering(vassalFaction));

            this.Game.Events.CloseUpdate(update);
        }

        /// <summary>
        /// Runs from the event queue after the update has closed, so it checks the faction's state
        /// at that point. It does nothing for a null faction or one that is not independent, and it
        /// passes a one-entry pooled list holding the current leader.
        /// </summary>
        private void TriggerMinorGathering(Faction faction)
        {
            if (faction != null && faction.IsIndependentFaction())
            {
                using (var list = PooledList<Character>.Get(1))
                {
                    list.Add(faction.GetCurrentLeader());
                    this.GatheringsDom.DoMinor(faction.GetLeadingHouse(), new ParamedKeyedScript(this.Game, "Politics.IndependenceOccasion", faction), list, "Independence");
                }
            }
        }

        
    }
}
