/*
 * Runs a league's call to arms for one side of a combat plan, in which the archon asks vassal
 * houses to join the fleet. GetCallableVassals lists the candidates, and CanIssue uses it to
 * decide whether a call makes sense. Do runs one decision per vassal through
 * DoDecisionByEachVassal, and the choice callbacks sort each house into AcceptCallList or
 * IgnoreCallList. Do then reports the outcome and applies emotions and status penalties. Both
 * lists are instance state that is cleared at the start of each round, and Do reads them once
 * DoDecisionByEachVassal returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Simulation.Combat.Morality;
using Telmetra.StarDynasties.Engine.Simulation.Military;
using Telmetra.StarDynasties.Engine.Simulation.Morality;
using Telmetra.StarDynasties.Engine.Simulation.Relationships.AI;
using Telmetra.StarDynasties.Engine.Simulation.SocialStatus;
using Telmetra.StarDynasties.Engine.Simulation.Traits.AI;
using Telmetra.StarDynasties.Engine.Simulation.Traits.Core;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Simulation.Combat.Logic
{
    class LeagueCallToArms
    {
        readonly Game Game;
        readonly Simulation.AdvisorTutorial.TutorialDom TutorialDom;
        readonly MoralityDom MoralityDom;
        readonly EmotionDom EmotionDom;
        readonly CombatDom CombatDom;
        readonly VisibilityDom VisibilityDom;
        readonly Engine.OpinionSys.OpinionDom OpinionDom;
        readonly SocialStatusDom SocialStatusDom;
        readonly FactionCallToArms FactionCallToArms;
        public readonly RefusedCallCrime RefusedCallCrime;
        /// <summary>
        /// Weights for the vassal's decision, in the order the choices are added: answering has a
        /// flat weight of 1. Ignoring has 5 raised to a power mapped from approval of the archon
        /// (-1 gives 1, +1 gives 0), times trait multipliers. An approval of -1 gives 5, 0 gives
        /// about 2.24 and +1 gives 1, before the traits.
        /// </summary>
        readonly List<ICalculationNode> AnswerCallWeightsList;

        public LeagueCallToArms(Game game)
        {
            Game = game;
            MoralityDom = Game.Domains.Get<MoralityDom>();
            EmotionDom = Game.Domains.Get<EmotionDom>();
            CombatDom = Game.Domains.Get<CombatDom>();
            VisibilityDom = Game.Domains.Get<VisibilityDom>();
            TutorialDom = Game.Domains.Get<Simulation.AdvisorTutorial.TutorialDom>();
            OpinionDom = Game.Domains.Get<Engine.OpinionSys.OpinionDom>();
            SocialStatusDom = Game.Domains.Get<SocialStatusDom>();
            FactionCallToArms = new FactionCallToArms(Game);
            RefusedCallCrime = new RefusedCallCrime(Game);
            AnswerCallWeightsList = new List<ICalculationNode>
            {
                new ConstantValue(1),
                new Multiply
                {
                    new Power(new ConstantValue(5), new LinearMapClamp(new AdjApprovalTo(Game, "Actor", "Archon"), -1, 1, 1, 0)),
                    new TraitToMultiplier<RuleBreaker>(Game, "Actor", 1.5f),
                    new TraitToMultiplier<Cowardly>(Game, "Actor", 1.25f),
                    new TraitToMultiplier<Greedy>(Game, "Actor", 1.25f),
                }
            };
        }

        /// <summary>
        /// Filled by the choice callbacks during DoDecisionByEachVassal and read by Do, so one
        /// instance handles one call at a time.
        /// </summary>
        readonly List<House> AcceptCallList = new List<House>();
        readonly List<House> IgnoreCallList = new List<House>();

        /// <summary>
        /// A call is possible only when the archon's house fights in this fleet without leading it,
        /// and at least one vassal qualifies; Any() stops the lazy vassal enumeration at the first
        /// hit.
        /// </summary>
        public bool CanIssue(League league, CombatPlanForSide plan)
        {
            House archonHouse = league.GetArchonHouse();
            return plan.Fleet.IsMember(archonHouse) && archonHouse != plan.Fleet.FleetLeadingHouse && GetCallableVassals(league, plan).Any();
        }

        public bool Do(House archonHouse, CombatPlanForSide plan)
        {
            EventUpdate update = Game.Events.OpenUpdate("Combat.CallToArmsUpdate", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
            update.SetLocation(plan.Fleet.Location, "StarSystem");
            var league = archonHouse.GetLeague();
            var archon = league.GetCurrentArchon();
            // Must run before the lists are read below, because the decisions' choice callbacks
            // are what fill them.
            DoDecisionByEachVassal(league, plan);
            // Recording the ignorers on the plan makes GetCallableVassals skip them, and systems
            // they rule, in any later call for this plan.
            plan.IgnoredCallToArmsHouses.UnionWith(IgnoreCallList);

            // No ignorers means the update reports a single responder or "all respond";
            // AcceptCallList.Count is not checked for zero here.
            if (IgnoreCallList.Count == 0)
            {
                if (AcceptCallList.Count == 1)
                {
                    update.UpdateName = "Combat.CallToArmsUpdate.OneRespond";
                    update.AddRelatedCharacter(AcceptCallList[0].GetCurrentHead(), "Ruler");
                    update.AddRelatedCharacter(archon, "Leader");
                }
                else
                {
                    update.UpdateName = "Combat.CallToArmsUpdate.AllRespond";
                    update.AddRelatedCharacter(archon, "Leader");
                }

                // When the archon leads the fleet personally, the opposing leader is also made
                // relevant to the update.
                if (archon == plan.Fleet.FleetLeader)
                    update.AddRelatedCharacter(plan.OpponentFleet.FleetLeader, MinimumImportance.Highest);

                EmotionDom.AddEventEmotion(update, "Combat.AllRespondedCallToArmsEmotion", league.GetArchons());
            }
            else
            {
                if (IgnoreCallList.Count == 1)
                {
                    update.UpdateName = "Combat.CallToArmsUpdate.OneIgnore";
                    update.SetParameter("IgnoredCall", IgnoreCallList[0].GetCurrentHead());
                }
                else
                {
                    update.UpdateName = "Combat.CallToArmsUpdate.MultipleIgnore";
                    update.SetParameter("IgnoredCall", new Persistence.PersistableList<Character>(IgnoreCallList.Select(h=>h.GetCurrentHead())));
                }

                update.SetLocation(plan.Fleet.Location);
                update.AddRelatedCharacter(archon, MinimumImportance.High, "Leader");
                update.AddRelatedCharacter(plan.Fleet.FleetLeader, MinimumImportance.High);
                update.AddRelatedCharacter(plan.OpponentFleet.FleetLeader, MinimumImportance.Highest);

                // Ignoring heads are named individually only while the total stays small: for
                // example, 2 ignorers plus 2 already related characters (4) are added, but 3 plus
                // 2 are not.
                if (IgnoreCallList.Count + update.RelatedCharacterByMinImportanceList.Count <= 4) 
                    update.AddRelatedCharacters(IgnoreCallList.Select(h => h.GetCurrentHead()), MinimumImportance.High);

                // Emotion strength is the share of responders who ignored. For example, 1 ignorer
                // and 3 acceptors give 1/4 = 0.25. The divisor is at least 1 because this branch
                // needs an ignorer.
                EmotionDom.AddEventEmotion(update, "Combat.DidNotReplyToCallEmotion", league.GetArchons(), 
                    ResponsibleParty.Equal(IgnoreCallList), IgnoreCallList.Count/((float) (IgnoreCallList.Count + AcceptCallList.Count)));

                // The archon loses 2 status if any ignoring house IsLeading, otherwise 1.
                SocialStatusDom.AddEvent("Combat.CallToArmsIgnoredStatusEvent", update, archon, IgnoreCallList.Any(h=>h.IsLeading()) ? -2 : -1);
            }

            update.SetParameter("NumIgnored", IgnoreCallList.Count);

            Game.Events.CloseUpdate(update);
            // True when at least one house answered, regardless of how many ignored.
            return AcceptCallList.Count > 0;
        }

        void DoDecisionByEachVassal(League league, CombatPlanForSide plan)
        {
            Character archon = league.GetCurrentArchon();
            // Clearing here resets the results of any earlier call before new decisions add to
            // them.
            AcceptCallList.Clear();
            IgnoreCallList.Clear();

            foreach (House callableHouse in GetCallableVassals(league, plan))
            {
                Character callableLeader = callableHouse.GetCurrentHead();
                VisibilityDom.EnsureAwarenessOf(callableLeader, plan.Fleet.FleetLeader);
                VisibilityDom.EnsureAwarenessOf(callableLeader, plan.OpponentFleet.FleetLeader);
                if (callableLeader.IsPlayerCharacter()) VisibilityDom.EnsureAwarenessOf(plan.Fleet.Location);

                // The fleet's leading house is already committed, so it gets no decision and lands
                // in neither list.
                if (plan.Fleet.FleetLeadingHouse != callableHouse)
                {
                    EventUpdate update = CombatDom.CreatePlanUpdate("Combat.AcceptCallToArmsDecisionUpdate", plan, null, false);
                    update.SetLocation(plan.Fleet.Location, "StarSystem");
                    update.AddRelatedCharacter(archon, "Leader");

                    var decision = new Decision(callableLeader, AnswerCallWeightsList, new RefList() { { "Archon", archon } });
                    
                    // Answering is offered disabled when the vassal cannot assign any personnel at
                    // the fleet's location; ignoring carries the refused-call crime's moral
                    // outcomes for this leader and archon.
                    decision.AddChoice(new DecisionChoice(Game, "Combat.CallToArms.AnswerChoice", () => VassalAnswersTheCall(callableHouse, plan),
                        new DecisionChoice.Config { IsDisabled = !CombatDom.AssignPersonnel.CanAssignAnyPersonnel(plan.Fleet.Location, callableHouse) }));
                    decision.AddChoice(new DecisionChoice(Game, "Combat.CallToArms.IgnoreChoice", () => VassalIgnoresTheCall(callableHouse, IgnoreCallList), 
                        new DecisionChoice.Config { MoralActOutcomes = RefusedCallCrime.GetOutcomes(callableLeader, archon) }));

                    Game.Events.CloseAsDecision(update, decision, false);
                }
            }
        }

        void VassalAnswersTheCall(House vassalHouse, CombatPlanForSide plan)
        {
            Character leader = vassalHouse.GetCurrentHead();
            Character archon = vassalHouse.GetCurrentArchon();

            AcceptCallList.Add(vassalHouse);

            CombatDom.AssignPersonnel.Assign(plan, new FleetHouseData(vassalHouse, archon));
            
            EventUpdate update = Game.Events.OpenUpdate("Combat.VassalAnswersCallToArmsUpdate", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
            update.SetLocation(vassalHouse.HomeSystem);
            update.AddRelatedCharacter(leader, "Vassal");
            update.SetParameter("Leader", archon);

            var houseCombat = vassalHouse.Get<Components.HouseCombat>();
            // Tiredness fades over 4 ticks since the house's last call, scaled by how much of its
            // military it supplied (0 maps to 0.25, 1 to 1). For example, 1 tick and half supplied
            // give 0.75 × 0.625 ≈ 0.47.
            float attackTiredness = ExtraMath.LinearMapClamp(houseCombat.TimeSinceLastCallToArmsInTicks(), 0, 4, 1, 0) * ExtraMath.LinearMapClamp(plan.Fleet.GetFractionOfMilitarySupplied(vassalHouse), 0, 1, 0.25f, 1);

            // Values of 0.01 or less add no emotion, so a house called 4 or more ticks ago feels
            // none.
            if (attackTiredness > 0.01f)
                EmotionDom.AddEventEmotion(update, "Combat.AttackTirednessEmotion", vassalHouse.HeadList, ResponsibleParty.Solely(archon), attackTiredness);

            // Recorded after the tiredness calculation so that this call counts toward the next
            // one, not this one.
            houseCombat.TrackMostRecentCallToArms();
            
            // A vassal that leads its faction passes the call on to its own faction's ruling
            // houses, but only when some of them are callable.
            if (vassalHouse.IsLeading())
            {
                if (FactionCallToArms.GetCallableRulingHouses(vassalHouse.GetFaction(), plan).Any())
                    FactionCallToArms.Do(vassalHouse, plan);
            }

            Game.Events.CloseUpdate(update);
        }

        void VassalIgnoresTheCall(House vassalHouse, List<House> ignoredList)
        {
            Character leader = vassalHouse.GetCurrentHead();
            Character archon = vassalHouse.GetCurrentArchon();

            ignoredList.Add(vassalHouse);

            EventUpdate update = Game.Events.OpenUpdate("Combat.VassalIgnoresCallToArmsUpdate", StoryAbstraction.LeakyDependent, ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
            update.SetLocation(vassalHouse.HomeSystem, "StarSystem");
            update.AddRelatedCharacter(leader, MinimumImportance.Highest, "Vassal");
            update.AddRelatedCharacter(archon, MinimumImportance.PlayerOnly, "Leader");
            RefusedCallCrime.TriggerMoralActs(update, leader, archon);
            
            Game.Events.CloseUpdate(update);
        }
        
        /// <summary>
        /// Lazy iterator that is re-evaluated on each enumeration, so plan state changed between
        /// uses gives fresh results. It yields the master faction's callable ruling houses first,
        /// then one leading house for each other league faction.
        /// </summary>
        IEnumerable<House> GetCallableVassals(League league, CombatPlanForSide plan)
        {
            Faction masterFaction = league.MasterFaction;

            foreach (House ruler in FactionCallToArms.GetCallableRulingHouses(masterFaction, plan))
            {
                yield return ruler;
            }

            foreach (Faction faction in league.FactionList)
            {
                if (faction == masterFaction) continue;
                House masterHouse = faction.GetLeadingHouse();
                // Houses that ignored an earlier call, or already fight on either side, are
                // skipped.
                if (plan.IgnoredCallToArmsHouses.Contains(masterHouse)) continue;
                if (plan.Fleet.IsMember(masterHouse)) continue;
                if (plan.OpponentFleet.IsMember(masterHouse)) continue;
                // The faction qualifies only if at least one of its systems has a ruling house
                // that is not an opponent, has not ignored a call, and can join the fleet.
                if (!faction.SystemList.Any(s => !plan.OpponentFleet.IsMember(s.RulingHouse) && !plan.IgnoredCallToArmsHouses.Contains(s.RulingHouse) && plan.Fleet.CanAddAsParticipant(s.RulingHouse))) continue;
                yield return masterHouse;
            }
        }
    }
}
