/*
 * Runs combat for the simulation and gives the player military hints. Awake builds the buildup,
 * call-off, personnel and resolution stages, the utility factors and the moral act factories, and
 * registers a map mode, a state checker and an integrity checker, so it must run before anything
 * else here is used. DoCombat first checks that each side can field personnel, then hands off to
 * DoCombatSafe. DoCombatSafe builds a plan and settles it as one of five outcomes: attacker
 * retreat, defender retreat, defender no-show, called-off attack or full resolution.
 * GetSuggestions reads the faction or league combat map to flag likely wins and likely losses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Diagnostics;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.ProximitySys;
using Telmetra.StarDynasties.Engine.Simulation.AdvisorTutorial;
using Telmetra.StarDynasties.Engine.Simulation.Combat.AI;
using Telmetra.StarDynasties.Engine.Simulation.Combat.Buildup;
using Telmetra.StarDynasties.Engine.Simulation.Combat.CombatResolution;
using Telmetra.StarDynasties.Engine.Simulation.Combat.Components;
using Telmetra.StarDynasties.Engine.Simulation.Combat.Logic;
using Telmetra.StarDynasties.Engine.Simulation.Combat.Negotiation;
using Telmetra.StarDynasties.Engine.Simulation.Combat.PreCombat;
using Telmetra.StarDynasties.Engine.Simulation.Kinship;
using Telmetra.StarDynasties.Engine.Simulation.Morality;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Wars.Components;
using Telmetra.StarDynasties.Engine.Simulation.ProximitySys.Components;
using Telmetra.StarDynasties.Engine.Simulation.States;
using Telmetra.StarDynasties.Engine.Simulation.Traits;
using Telmetra.StarDynasties.Engine.Suggestions;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Text.Parsing;

namespace Telmetra.StarDynasties.Engine.Simulation.Combat
{
    [After(typeof(TraitDom))]
    class CombatDom : Domain, ISuggestionGenerator
    {
        /// <summary>
        /// Pipeline stages for a combat; each stays null until Awake creates it.
        /// </summary>
        CombatBuildup combatBuildup;
        RevisedCombatBuildup revisedCombatBuildup;
        RevisedCombatResolution combatResolution;
        AssignPersonnel assignPersonnel;
        CallOffTheAttack callOffTheAttack;
        TutorialDom TutorialDom;
        
        public CombatBuildup CombatBuildup
        {
            get { return combatBuildup; }
        }

        public RevisedCombatBuildup RevisedCombatBuildup
        {
            get { return revisedCombatBuildup; }
        }

        public RevisedCombatResolution RevisedCombatResolution
        {
            get { return combatResolution; }
        }

        public AssignPersonnel AssignPersonnel
        {
            get { return assignPersonnel; }
        }

        public CallOffTheAttack CallOffTheAttack
        {
            get { return callOffTheAttack; }
        }

        /// <summary>
        /// Utility factors built once in Awake and exposed for other code to read.
        /// </summary>
        public SafetyOfHomeSystemUtilityFactor SafetyOfHomeSystemUtilityFactor { get; private set; }
        public SupportInCombatUtilityFactor SupportedInCombatUtilityFactor { get; private set; }
        public CombatMilitaryLossUtilityFactor CombatParticipationUtilityFactor { get; private set; }
        public VassalCombatFatigueUtilityFactor VassalCombatFatigueUtilityFactor { get; private set; }

        /// <summary>
        /// Moral act factories; the crimes pass -2, the favours pass a rule factory with 2, and
        /// both defense variants also attach a kinship rule factory with -2.
        /// </summary>
        public SimpleMoralActFactory RefusedAssistAttackCrime { get; private set; }
        public SimpleMoralActFactory AssistAttackFavour { get; private set; }
        public SimpleMoralActFactory RefusedAssistDefenseCrime { get; private set; }
        public SimpleMoralActFactory AssistDefenseFavour { get; private set; }
        
        EmotionDom EmotionDom;

        public override void Awake()
        {
            // Prepares the CombatPrediction cache before any combat object is built.
            CombatPrediction.PrepCache();
            TutorialDom = Game.Domains.Get<TutorialDom>();
            // EmotionDom supplies the emotions attached to the retreat and no-show updates below.
            EmotionDom = Game.Domains.Get<EmotionDom>();
            assignPersonnel = new AssignPersonnel(Game);
            combatBuildup = new CombatBuildup(Game);
            callOffTheAttack = new CallOffTheAttack(Game);
            revisedCombatBuildup = new RevisedCombatBuildup(Game);
            combatResolution = new RevisedCombatResolution(Game);
            // Registers this domain's map mode, state checker and integrity checker with other
            // systems, once for each Awake call.
            Game.Domains.Get<MapDom>().AddMapMode(new CombatMapMode(Game));
            Game.Domains.Get<StateDom>().AddChecker(new CombatStateChecker(Game));
            Game.IntegrityChecker.AddIntegrityChecker(new CombatIntegrityChecker(Game));
            SafetyOfHomeSystemUtilityFactor = new SafetyOfHomeSystemUtilityFactor(Game);
            SupportedInCombatUtilityFactor = new SupportInCombatUtilityFactor(Game);
            CombatParticipationUtilityFactor = new CombatMilitaryLossUtilityFactor(Game);
            VassalCombatFatigueUtilityFactor = new VassalCombatFatigueUtilityFactor(Game);

            RefusedAssistAttackCrime = new SimpleMoralActFactory(Game, "Combat.StandardAttack.RefusedAssistAttackCrime", MoralActType.Crime, -2);
            AssistAttackFavour = new SimpleMoralActFactory(Game, "Combat.StandardAttack.AssistAttackFavour", MoralActType.Favour, new MoralRuleFactory(Game, "Combat.StandardAttack.AssistAttackFavourMoralRule", 2));
            RefusedAssistDefenseCrime = new SimpleMoralActFactory(Game, "Combat.StandardAttack.RefusedAssistDefenseCrime", MoralActType.Crime, -2, new KinshipMoralRuleFactory(Game, -2));
            AssistDefenseFavour = new SimpleMoralActFactory(Game, "Combat.StandardAttack.AssistDefenseFavour", MoralActType.Favour, new MoralRuleFactory(Game, "Combat.StandardAttack.AssistDefenseFavourMoralRule", 2), new KinshipMoralRuleFactory(Game, -2));
        }
        
        /// <summary>
        /// Lazy iterator that yields at most two hints: one for systems the player could likely win
        /// by attacking and one for systems the player would likely lose if attacked. It yields
        /// nothing when the player house has no faction.
        /// </summary>
        public IEnumerable<IPlayerSuggestion> GetSuggestions()
        {
            var playerFaction = Game.PlayerHouse.GetFaction();
            if (playerFaction == null) yield break;
            CombatMap combatMap;
            IList<StarSystem> nearbySystems;
            IEnumerable<StarSystem> borderSystems;

            // The faction acts alone unless it is in a league and is its master. In that case the
            // nearby systems, the border systems and the combat map are all taken from the whole
            // league.
            if (playerFaction.League == null || !playerFaction.IsMasterFaction())
            {
                nearbySystems = playerFaction.Get<FactionProximity>().NearbySystemList;
                // A border system is an owned system with at least one nearby faction other than
                // the player's.
                borderSystems = playerFaction.SystemList.Where(
                    s => s.Get<StarProximity>().NearbyFactionList.Any(f => f != playerFaction));
                combatMap = playerFaction.Get<FactionCombatMap>();
            }
            else
            {
                nearbySystems = playerFaction.League.Get<LeagueProximity>().NearbySystemList;
                borderSystems =
                    playerFaction.League.FactionList.SelectMany(f => f.SystemList)
                        .Where(s => s.Get<StarProximity>().NearbyFactionList.Any(nf => nf.League != playerFaction.League));
                combatMap = playerFaction.League.Get<LeagueCombatMap>();
            }
            
            // A target counts when the attack PWC is at least 0.8 and the player's own faction is
            // at war with the owner, even in league mode. The query is lazy, so Count, Any and
            // each First run the filter again.
            var win = nearbySystems
                .Where(s => combatMap.GetAttack(s).PWC >= 0.8f && playerFaction.Get<FactionWars>().IsConsideredAtWarWith(s.Faction));

            // A single target gets a hint naming that system as its subject; several targets are
            // listed through a ParamedScript instead.
            if (win.Count() == 1)
            {
                yield return new SimplePlayerSuggestion(Game, "hintadvantage", SuggestionGenerator.IconInfo,
                    LazyText.Get("You currently have a significant military advantage if you were to attack ", win.First()), win.First(),
                    new SuggestedInfo(win.First()));
            }
            else if (win.Any())
            {
                yield return new SimplePlayerSuggestion(Game, "hintadvantage", SuggestionGenerator.IconInfo,
                    LazyText.Get(new ParamedScript(Game, "You currently have a significant military advantage if you were to attack one of these systems;" + Environment.NewLine + "{listAsList(0)}", win)));
            }
            var losing = new List<StarSystem>();
            foreach (var starSystem in borderSystems)
            {
                // Starting at 1 means a border system with no remaining enemy factions can never
                // be marked as losing.
                var minWinP = 1f;
                
                // Because && binds tighter than ||, this drops player factions and any faction
                // that shares the player's non-null league; every other nearby faction counts as a
                // potential attacker.
                var enemyFactions = starSystem.Get<StarProximity>().NearbyFactionList.Where(f => !(f.IsPlayerFaction() || playerFaction.League != null && playerFaction.League == f.League || playerFaction.IsMasterFaction() && f.League != null && f.League == playerFaction.League));
                foreach (var faction in enemyFactions)
                {
                    var myDefence = combatMap.GetDefense(faction, starSystem);
                    // Keeps the worst defense odds across all enemies. For example, PWC values of
                    // 0.5 and 0.15 give 0.15, which is at most 0.2, so the system is added to
                    // losing.
                    minWinP = Math.Min(minWinP, myDefence.PWC);
                }
                
                if (minWinP <= 0.2f)
                {
                    losing.Add(starSystem);
                }
            }
            if (losing.Count == 1)
            {
                yield return new SimplePlayerSuggestion(Game, "hintdisadvantage", SuggestionGenerator.IconUrgent,
                    LazyText.Get("You currently have a significant military disadvantage if you were to be attacked at ", losing[0]), losing[0],
                    new SuggestedInfo(losing[0]));
            }
            else if (losing.Count > 1)
            {
                yield return new SimplePlayerSuggestion(Game, "hintdisadvantage", SuggestionGenerator.IconUrgent,
                    LazyText.Get(new ParamedScript(Game, "You currently have a significant military disadvantage if you were to be attacked at one of these systems;" + Environment.NewLine + "{listAsList(0)}", losing)));
            }
        }
        
        /// <summary>
        /// The attacker is checked first, so when neither side can field personnel the attacker's
        /// failure decides the outcome. In both early exits an attacker who held surprise loses it
        /// through the SurpriseLost callback, and the result has empty ally lists.
        /// </summary>
        public CombatResult DoCombat(CombatContext context)
        {
            if (!assignPersonnel.CanAssignAnyPersonnel(context.StarSystem, context.AttackingHouse))
            {
                if (context.AttackerStartsWithSurprise && context.SurpriseLost != null) context.SurpriseLost();
                EventUpdate emptyUpdate = Game.Events.OpenUpdate("Combat.CannotAttackNoPersonnelUpdate", StoryAbstraction.TightDependent);
                emptyUpdate.SetLocation(context.StarSystem, "StarSystem");
                // The attacker's head is the main Character here; the defender's head appears only
                // at player-only importance.
                emptyUpdate.AddRelatedCharacter(context.AttackingHouse.GetCurrentHead(), "Character");
                emptyUpdate.AddRelatedCharacter(context.DefendingHouse.GetCurrentHead(), MinimumImportance.PlayerOnly);
                Game.Events.CloseUpdate(emptyUpdate);
                // An attacker with no personnel loses the combat without fighting.
                return new CombatResult(context.AttackingHouse, context.DefendingHouse, context.StarSystem, false, MemoryHelper.EmptyList<Character>(), MemoryHelper.EmptyList<Character>());
            }
            if (!assignPersonnel.CanAssignAnyPersonnel(context.StarSystem, context.DefendingHouse))
            {
                if (context.AttackerStartsWithSurprise && context.SurpriseLost != null) context.SurpriseLost();
                EventUpdate emptyUpdate = Game.Events.OpenUpdate("Combat.CannotDefendNoPersonnelUpdate", StoryAbstraction.TightDependent);
                emptyUpdate.SetLocation(context.StarSystem, "StarSystem");
                // The roles are swapped from the attacker case: the defender's head is the main
                // Character.
                emptyUpdate.AddRelatedCharacter(context.AttackingHouse.GetCurrentHead(), MinimumImportance.PlayerOnly);
                emptyUpdate.AddRelatedCharacter(context.DefendingHouse.GetCurrentHead(), "Character");
                Game.Events.CloseUpdate(emptyUpdate);
                // A defender with no personnel hands the attacker the victory without a fight.
                return new CombatResult(context.AttackingHouse, context.DefendingHouse, context.StarSystem, true, MemoryHelper.EmptyList<Character>(), MemoryHelper.EmptyList<Character>());
            }
            return DoCombatSafe(context);
        }

        /// <summary>
        /// Returns the update still open; the caller must close it with Game.Events.CloseUpdate,
        /// which the other methods here do for their own updates.
        /// </summary>
        public EventUpdate CreatePlanUpdate(string updateName, CombatPlanForSide plan, MinimumImportance? leaderVisLevel = MinimumImportance.Medium, bool addPlayerIfParticipant = true)
        {
            EventUpdate planUpdate = Game.Events.OpenUpdate(updateName, StoryAbstraction.TightDependent);
            SetPlanUpdate(planUpdate, plan, leaderVisLevel, addPlayerIfParticipant);
            return planUpdate;
        }

        /// <summary>
        /// A null leaderVisLevel adds the leaders with no importance level; a non-null one applies
        /// that level to both leaders. addOpponent controls whether the enemy leader is added at
        /// all.
        /// </summary>
        public void SetPlanUpdate(EventUpdate update, CombatPlanForSide plan, MinimumImportance? leaderVisLevel = MinimumImportance.Medium, bool addPlayerIfParticipant = true, bool addOpponent = true)
        {
            update.SetLocation(plan.Fleet.Location, "StarSystem");
            if (leaderVisLevel == null)
            {
                update.AddRelatedCharacter(plan.Fleet.FleetLeader, "Character");
                if (addOpponent) update.AddRelatedCharacter(plan.OpponentFleet.FleetLeader, "EnemyCharacter");
            }
            else
            {
                update.AddRelatedCharacter(plan.Fleet.FleetLeader, leaderVisLevel.Value, "Character");
               if (addOpponent) update.AddRelatedCharacter(plan.OpponentFleet.FleetLeader, leaderVisLevel.Value, "EnemyCharacter");
            }
            // The player character is attached at player-only importance when the player house is
            // a member of either fleet.
            if (addPlayerIfParticipant)
            {
                if (plan.Fleet.MemberHouseList.Contains(Game.PlayerHouse) ||
                    plan.OpponentFleet.MemberHouseList.Contains(Game.PlayerHouse))
                {
                    update.AddRelatedCharacter(Game.PlayerCharacter,MinimumImportance.PlayerOnly);
                }
            }
            // Stores a CombatPlanReport built from the plan so the event text can read it.
            update.SetParameter("CombatPlan", new CombatPlanReport(plan));
        }

        /// <summary>
        /// The checks run in a fixed order, so their order decides the outcome. If both fleets
        /// retreat, the attacker's retreat wins and the attacker loses. A no-show is only
        /// considered when neither side retreats.
        /// </summary>
        CombatResult DoCombatSafe(CombatContext context)
        {
            var combatPlan = revisedCombatBuildup.Do(context);
            CombatResult result;

            if (combatPlan.AttackingFleet.IsRetreating)
            {
                PreSkirmishRetreat(combatPlan.AttackingPlan);
                result = new CombatResult(context.AttackingHouse, context.DefendingHouse, context.StarSystem, false,
                    combatPlan.AttackingFleet.AllyList, combatPlan.DefendingFleet.AllyList);
            }
            else if (combatPlan.DefendingFleet.IsRetreating)
            {
                PreSkirmishRetreat(combatPlan.DefendingPlan);
                result = new CombatResult(context.AttackingHouse, context.DefendingHouse, context.StarSystem, true, combatPlan.AttackingFleet.AllyList, combatPlan.DefendingFleet.AllyList);
            }
            else if (combatPlan.DefendingFleet.ProjectedStrength.Total == 0)
            {
                DefenderDoesntShow(combatPlan);
                result = new CombatResult(context.AttackingHouse, context.DefendingHouse, context.StarSystem, true, combatPlan.AttackingFleet.AllyList, combatPlan.DefendingFleet.AllyList);
            }
            else if (callOffTheAttack.Do(combatPlan.DefendingPlan))
            {
                PreSkirmishRetreat(combatPlan.AttackingPlan);
                result = new CombatResult(context.AttackingHouse, context.DefendingHouse, context.StarSystem, false,
                    combatPlan.AttackingFleet.AllyList, combatPlan.DefendingFleet.AllyList);
            }
            else
            {
                // Only this branch runs the full resolution; its return value is true when the
                // attacker wins.
                bool attackerVictory = combatResolution.Do(combatPlan);
                result = new CombatResult(context.AttackingHouse, context.DefendingHouse, context.StarSystem,
                    attackerVictory,
                    combatPlan.AttackingFleet.AllyList,
                    combatPlan.DefendingFleet.AllyList);
            }
            return result;
        }


        /// <summary>
        /// The plan passed in belongs to the retreating side, and IsAttacker selects the matching
        /// update key.
        /// </summary>
        void PreSkirmishRetreat(CombatPlanForSide plan)
        {
            EventUpdate planUpdate = Game.Events.OpenUpdate(plan.IsAttacker ? "Combat.PreSkirmishRetreat.Attacker.Update" : "Combat.PreSkirmishRetreat.Defender.Update", StoryAbstraction.TightDependent);
            planUpdate.SetLocation(plan.CombatContext.StarSystem, "StarSystem");
            planUpdate.SetParameter("Character", plan.Fleet.FleetLeader);
            planUpdate.AddRelatedCharacter(plan.Fleet.FleetLeader, MinimumImportance.Medium);
            planUpdate.AddRelatedCharacter(plan.OpponentFleet.FleetLeader, MinimumImportance.Medium);

            // The emotion goes to the opponent's leader and carries the retreating fleet's
            // estimated chance of winning against the opponent.
            EmotionDom.AddEventEmotion(planUpdate, "Combat.EnemyRetreatedEmotion", plan.OpponentFleet.FleetLeader,
                null, CombatPrediction.EstimateProbWinCombat(plan.Fleet.ProjectedStrength, plan.OpponentFleet.ProjectedStrength));
            Game.Events.CloseUpdate(planUpdate);
        }


        void DefenderDoesntShow(CombatPlan plan)
        {
            EventUpdate planUpdate = Game.Events.OpenUpdate("Combat.DefenderDoesntShowUpdate", StoryAbstraction.TightDependent);
            planUpdate.SetLocation(plan.CombatContext.StarSystem, "StarSystem");
            planUpdate.AddRelatedCharacter(plan.AttackingFleet.FleetLeader, MinimumImportance.Medium,
                "Attacker");
            planUpdate.AddRelatedCharacter(plan.DefendingFleet.FleetLeader, MinimumImportance.Medium,
                "Defender");
            // The attacking leader gets the emotion at a fixed 1, since there was nothing to
            // fight.
            EmotionDom.AddEventEmotion(planUpdate, "Combat.EnemyDidntShowEmotion", plan.AttackingFleet.FleetLeader,
                null, 1f);
            Game.Events.CloseUpdate(planUpdate);
        }

        /// <summary>
        /// Returns the attacker's share of the squared strengths. For example, 3 against 1 gives
        /// 9/(9+1) = 0.9, and 0 against any positive strength gives 0.
        /// </summary>
        public static float CalcProbWinContest(float attackerStrength, float defenderStrength)
        {
            // A zero sum returns even odds, which avoids 0/0 when both strengths are zero; it also
            // returns 0.5 for opposite nonzero values such as 2 and -2.
            if (attackerStrength + defenderStrength == 0f) return 0.5f;
            float p1 = attackerStrength*attackerStrength;
            float p2 = defenderStrength*defenderStrength;
            return p1/(p1 + p2);
        }
    }
}
