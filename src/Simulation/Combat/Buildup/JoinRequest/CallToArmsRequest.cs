/*
 * Decides whether a house answers a call to arms and joins one side of a combat buildup. Do works
 * out the moral outcomes of accepting and of refusing for the house's current head. For the
 * player's house it shows a two-choice decision whose callbacks run AcceptRequest or RefuseRequest
 * later. For any other house it scores a DecisionLogic and calls one of them at once. Accepting
 * adds the house to the plan's fleet and logs it to the buildup, and refusing records the house in
 * the plan's ignored list; during an attacker's surprise, both keep their events hidden.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.Combat.Buildup.JoinRequest
{
    using System.Collections.Generic;

    using Telmetra.StarDynasties.Engine.Evaluator;
    using Telmetra.StarDynasties.Engine.Simulation.Combat.Logic;
    using Telmetra.StarDynasties.Engine.Simulation.Core;
    using Telmetra.StarDynasties.Engine.Simulation.Military;
    using Telmetra.StarDynasties.Engine.Simulation.Morality;
    using Telmetra.StarDynasties.Engine.Simulation.Traits.Core;

    /// <summary>
    /// Only holds domain references taken once at construction, so every call passes its buildup,
    /// plan and target house explicitly.
    /// </summary>
    internal class CallToArmsRequest
    {
        #region Constants and Fields

        private readonly Game Game;

        private readonly CoreDom CoreDom;

        private readonly CombatDom CombatDom;

        private readonly MoralityDom MoralityDom;

        private readonly VisibilityDom VisibilityDom;

        /// <summary>
        /// Supplies the moral act factory used to price both accepting and refusing.
        /// </summary>
        private readonly CombatJoinRequestManager JoinRequestManager;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Domains are looked up by type once here so that each request reuses them; nothing here
        /// checks that a lookup found its domain.
        /// </summary>
        public CallToArmsRequest(Game game, CombatJoinRequestManager manager)
        {
            this.Game = game;
            this.JoinRequestManager = manager;

            this.CoreDom = this.Game.Domains.Get<CoreDom>();
            this.CombatDom = this.Game.Domains.Get<CombatDom>();
            this.MoralityDom = this.Game.Domains.Get<MoralityDom>();
            this.VisibilityDom = this.Game.Domains.Get<VisibilityDom>();
        }

        #endregion

        #region Public Methods and Operators

        public void Do(CombatBuildupController buildup, CombatPlanForSide plan, House targetHouse)
        {
            // The choice belongs to the house's current head, and the master is that head's
            // master; both feed the event text and the AI scoring.
            Character targetCurrentHead = targetHouse.GetCurrentHead();
            Character master = this.CoreDom.Traversal.GetMaster(targetCurrentHead);

            // Both outcome lists are computed before branching, so the player's choices and the AI
            // scoring see the same lists; this call passes true, true, whereas the public
            // GetJoinDecisionLogic passes false, false.
            IList<MoralActOutcome> acceptOutcomes = this.JoinRequestManager.JoinCombatMoralActFactory.GetOutcomesIfSupport(targetCurrentHead, plan, true, true);
            IList<MoralActOutcome> refuseOutcomes = this.JoinRequestManager.JoinCombatMoralActFactory.GetOutcomesIfRefuse(targetCurrentHead, plan);

            // For the player's house, closing the event as a decision only presents the choices;
            // AcceptRequest or RefuseRequest runs later from a callback, so nothing after this
            // branch may assume the request is resolved.
            if (targetHouse.IsPlayerHouse())
            {
                // player is going to be involved in the battle, choose with UI

                // consequences, a house is being revealed
                if (plan.IsAttacker)
                {
                    // An attacking plan must settle visibility through the betrayal/surprise logic
                    // before the player is shown the event.
                    this.CombatDom.RevisedCombatBuildup.BetraySurprise.PrePlayerInvolvementVisibility(buildup, plan);
                }

                EventUpdate update = this.CombatDom.CreatePlanUpdate("Combat.RevisedCallToArmsUpdate", plan, MinimumImportance.Medium, true);
                update.SetLocation(plan.CombatContext.StarSystem, null);
                update.AddRelatedCharacter(master, "Master");
                update.AddRelatedCharacter(plan.Fleet.FleetLeader, "FleetLeader");
                update.AddRelatedCharacter(plan.OpponentFleet.FleetLeader, "OpponentFleetLeader");

                // Each choice's config carries the outcome list computed above for that option,
                // and its lambda captures buildup, plan and targetHouse for the later call.
                Decision decision = new Decision(this.Game.PlayerCharacter, null, null);
                decision.AddChoice(new DecisionChoice(
                    this.Game,
                    "Combat.RevisedCallToArms.AcceptChoice",
                    () => { this.AcceptRequest(buildup, plan, targetHouse); },
                    new DecisionChoice.Config { MoralActOutcomeList = acceptOutcomes }));
                decision.AddChoice(new DecisionChoice(
                    this.Game,
                    "Combat.RevisedCallToArms.RefuseChoice",
                    () => { this.RefuseRequest(buildup, plan, targetHouse); },
                    new DecisionChoice.Config { MoralActOutcomeList = refuseOutcomes }));

                this.Game.Events.CloseAsDecision(update, decision, false);
            }
            else
            {
                // Non-player houses resolve synchronously: the weighted logic's Result picks the
                // branch right away.
                DecisionLogic logic = this.GetJoinDecisionLogic(plan, targetCurrentHead, master, acceptOutcomes, refuseOutcomes);

                if (logic.Result)
                {
                    this.AcceptRequest(buildup, plan, targetHouse);
                }
                else
                {
                    this.RefuseRequest(buildup, plan, targetHouse);
                }
            }
        }

        /// <summary>
        /// Lets callers query the AI choice without acting on it; because it rebuilds the accept
        /// outcomes with false, false, its score can differ from what Do would compute for the same
        /// house.
        /// </summary>
        public DecisionLogic GetJoinDecisionLogic(CombatPlanForSide plan, House targetHouse)
        {
            Character targetCurrentHead = targetHouse.GetCurrentHead();
            Character master = this.CoreDom.Traversal.GetMaster(targetCurrentHead);

            IList<MoralActOutcome> acceptOutcomes = this.JoinRequestManager.JoinCombatMoralActFactory.GetOutcomesIfSupport(targetCurrentHead, plan, false, false);
            IList<MoralActOutcome> refuseOutcomes = this.JoinRequestManager.JoinCombatMoralActFactory.GetOutcomesIfRefuse(targetCurrentHead, plan);

            return this.GetJoinDecisionLogic(plan, targetCurrentHead, master, acceptOutcomes, refuseOutcomes);
        }

        #endregion

        #region Methods

        /// <summary>
        /// The update is opened before moral acts are triggered and stays open until after the
        /// buildup log, because update.OutcomeList is handed to OnBuildupEventLogged; it is closed
        /// only at the end.
        /// </summary>
        private void AcceptRequest(CombatBuildupController buildup, CombatPlanForSide plan, House targetHouse)
        {
            // propagate visibility

            Character targetCurrentHead = targetHouse.GetCurrentHead();
            Character master = this.CoreDom.Traversal.GetMaster(targetCurrentHead);
            // Awareness is made mutual with the fleet leader and with each ally of the fleet.
            this.VisibilityDom.EnsureMutualAwareness(targetCurrentHead, plan.Fleet.FleetLeader);
            this.VisibilityDom.EnsureMutualAwareness(targetCurrentHead, plan.Fleet.AllyList);
            // The target's home system is passed to EnsureAwarenessOf only when the opposing fleet
            // is led by the player character.
            if (plan.OpponentFleet.FleetLeader.IsPlayerCharacter())
            {
                this.VisibilityDom.EnsureAwarenessOf(targetHouse.HomeSystem);
            }

            // new event, but communicates that this supporter has definitely decided to join

            EventUpdate update = this.Game.Events.OpenUpdate("Combat.RevisedAcceptCallToArmsUpdate", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
            update.SetParameter("IgnoreInPlayerCombat", true);
            update.SetLocation(plan.CombatContext.StarSystem, "StarSystem");
            update.AddRelatedCharacter(targetCurrentHead, MinimumImportance.PlayerOnly, "Character");
            update.SetParameter("Master", master);
            update.SetParameter("AskingCharacter", plan.Fleet.FleetLeader);
            // While the attacker still holds surprise, the acceptance event is marked hidden.
            if (plan.IsAttacker && plan.HasSurprise)
            {
                update.IsHidden = true;
            }

            this.MoralityDom.TriggerMoralActs(update, this.JoinRequestManager.JoinCombatMoralActFactory.GetMoralActsIfSupport(targetCurrentHead, plan, false, false), false);
            // A house that can be a participant gets personnel assigned, is added and gets a
            // commander, and its log entry includes relevant strength at its home system;
            // otherwise it is only added and logged as a supporter, with no commander or strength.
            if (plan.Fleet.CanAddAsParticipant(targetHouse))
            {
                FleetHouseData data = new FleetHouseData(targetCurrentHead.House, plan.Fleet.FleetLeader);
                // SetCommander below reads data.Commander after Assign has run with this same data
                // object, so the two calls must stay in this order.
                this.CombatDom.AssignPersonnel.Assign(plan, data);
                plan.Fleet.Add(targetHouse);
                plan.Fleet.SetCommander(targetHouse, data.Commander);
                buildup.OnBuildupEventLogged(plan.IsAttacker, true, true, targetHouse.HomeSystem, update.OutcomeList, 
                    "Combat.BuildupLog.HouseBecomesParticipant", 
                    targetHouse.GetCurrentHead(), plan.Fleet.FleetLeader, plan.Fleet.CalculateRelevantStrength(targetHouse.HomeSystem));
            }
            else
            {
                plan.Fleet.Add(targetHouse);
                buildup.OnBuildupEventLogged(plan.IsAttacker, true, true, targetHouse.HomeSystem, update.OutcomeList,
                    "Combat.BuildupLog.HouseBecomesSupporter", 
                    targetHouse.GetCurrentHead(), plan.Fleet.FleetLeader);
            }

            this.Game.Events.CloseUpdate(update);
        }

        private void RefuseRequest(CombatBuildupController buildup, CombatPlanForSide plan, House targetHouse)
        {
            Character targetCurrentHead = targetHouse.GetCurrentHead();
            Character master = this.CoreDom.Traversal.GetMaster(targetCurrentHead);

            // When the player leads the fleet, the refusal enters the buildup log immediately,
            // with outcomes computed from the refuse acts, before any event is opened.
            if (buildup.IsPlayerFleetLeader)
            {
                buildup.OnBuildupEventLogged(plan.IsAttacker, true, false, targetHouse.HomeSystem, this.MoralityDom.GetOutcomes(this.JoinRequestManager.JoinCombatMoralActFactory.GetMoralActsIfRefuse(targetCurrentHead, plan)),
                    "Combat.BuildupLog.RefuseCall",
                    targetCurrentHead, master);
            }

            // logging

            EventUpdate update = this.Game.Events.OpenUpdate("Combat.RevisedRefusedCallToArmsUpdate", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
            update.SetParameter("IgnoreInPlayerCombat", true);
            update.SetLocation(plan.CombatContext.StarSystem, "StarSystem");
            update.AddRelatedCharacter(targetCurrentHead, MinimumImportance.Highest, "Character");
            update.AddRelatedCharacter(master, MinimumImportance.Highest, "Master");
            update.AddRelatedCharacter(plan.Fleet.FleetLeader, MinimumImportance.PlayerOnly, "AskingCharacter");

            // In a surprise attack the event is hidden and moral acts fire now only if the player
            // leads the fleet; otherwise they are deferred to RefuseRequestPostSurpriseUpdate,
            // queued to run after the surprise. Without surprise the opposing leader is added and
            // the acts fire at once.
            if (plan.IsAttacker && plan.HasSurprise)
            {
                update.IsHidden = true;

                buildup.QueuePostSurpriseAction(() => { this.RefuseRequestPostSurpriseUpdate(plan, targetHouse); });

                if (plan.Fleet.FleetLeader.IsPlayerCharacter())
                {
                    this.MoralityDom.TriggerMoralActs(update, this.JoinRequestManager.JoinCombatMoralActFactory.GetMoralActsIfRefuse(targetCurrentHead, plan), false);
                }
            }
            else
            {
                update.AddRelatedCharacter(plan.OpponentFleet.FleetLeader, MinimumImportance.PlayerOnly);
                this.MoralityDom.TriggerMoralActs(update, this.JoinRequestManager.JoinCombatMoralActFactory.GetMoralActsIfRefuse(targetCurrentHead, plan), false);
            }

            // Every refusal, on any branch, records the house here; nothing here checks whether it
            // is already listed.
            plan.IgnoredCallToArmsHouses.Add(targetHouse);
            this.Game.Events.CloseUpdate(update);
        }

        /// <summary>
        /// Skips everything when the player leads the fleet, because RefuseRequest already
        /// triggered the acts in that case, so across both methods the refuse acts fire once. The
        /// head and master are looked up again when this runs, not when it was queued.
        /// </summary>
        private void RefuseRequestPostSurpriseUpdate(CombatPlanForSide plan, House targetHouse)
        {
            if (!plan.Fleet.FleetLeader.IsPlayerCharacter())
            {
                Character targetCurrentHead = targetHouse.GetCurrentHead();
                Character master = this.CoreDom.Traversal.GetMaster(targetCurrentHead);

                EventUpdate update = this.Game.Events.OpenUpdate("Combat.RevisedRefusedCallToArmsUpdate", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
                update.SetParameter("IgnoreInPlayerCombat", true);
                update.SetLocation(plan.CombatContext.StarSystem, "StarSystem");
                update.AddRelatedCharacter(targetCurrentHead, MinimumImportance.Highest, "Character");
                update.AddRelatedCharacter(master, MinimumImportance.Highest, "Master");
                update.AddRelatedCharacter(plan.Fleet.FleetLeader, MinimumImportance.PlayerOnly, "AskingCharacter");
                update.AddRelatedCharacter(plan.OpponentFleet.FleetLeader, MinimumImportance.PlayerOnly);
                this.MoralityDom.TriggerMoralActs(update, this.JoinRequestManager.JoinCombatMoralActFactory.GetMoralActsIfRefuse(targetCurrentHead, plan), false);
                this.Game.Events.CloseUpdate(update);
            }
        }

        /// <summary>
        /// Sums weighted factors for the head: opinion and kinship towards the master, then the
        /// fleet leader, count for joining; towards the opposing leader they count against with
        /// mirrored weights; comfort with each outcome list, a Cowardly trait, and the fight being
        /// in the home system also weigh in.
        /// </summary>
        private DecisionLogic GetJoinDecisionLogic(CombatPlanForSide plan, Character targetCurrentHead, Character master, IList<MoralActOutcome> acceptOutcomes, IList<MoralActOutcome> refuseOutcomes)
        {
            DecisionLogic logic = DecisionLogic.Get(this.Game, 4);
            logic.Add(OpinionOfDecisionFactor.Get(this.Game, targetCurrentHead, master, 10));
            logic.Add(KinshipToDecisionFactor.Get(this.Game, targetCurrentHead, master, 5));
            // When the master is the fleet leader, the second pair is skipped so the same
            // character is not weighed twice; for example, a head whose master leads the fleet
            // gets one opinion (10) and one kinship (5) factor for that person instead of two
            // each.
            if (master != plan.Fleet.FleetLeader)
            {
                logic.Add(OpinionOfDecisionFactor.Get(this.Game, targetCurrentHead, plan.Fleet.FleetLeader, 10));
                logic.Add(KinshipToDecisionFactor.Get(this.Game, targetCurrentHead, plan.Fleet.FleetLeader, 5));
            }

            logic.Add(OpinionOfDecisionFactor.Get(this.Game, targetCurrentHead, plan.OpponentFleet.FleetLeader, -10));
            logic.Add(KinshipToDecisionFactor.Get(this.Game, targetCurrentHead, plan.OpponentFleet.FleetLeader, -5));
            // Comfort with accepting counts at +10 and comfort with refusing at -10, so the two
            // outcome lists pull in opposite directions.
            logic.Add(PoliticalComfortDecisionFactor.Get(this.Game, targetCurrentHead, acceptOutcomes, "accepting", 10));
            logic.Add(PoliticalComfortDecisionFactor.Get(this.Game, targetCurrentHead, refuseOutcomes, "refusing", -10));
            logic.Add(TraitDecisionFactor.Get(this.Game, targetCurrentHead, typeof(Cowardly), -4));
            logic.Add(IsHomeSystemDecisionFactor.Get(this.Game, targetCurrentHead, plan.CombatContext.StarSystem, 10));
            // The tutorial factor applies only while the player leads the fleet and the combat
            // buildup launch tutorial lock is still not unlocked.
            if (plan.Fleet.FleetLeader.IsPlayerCharacter() && !this.Game.TutorialStateManager.IsUnlocked(RevisedTutorial.TutorialLock.CombatBuildupLaunch))
            {
                logic.Add(IsInTutorialFactor.Get(this.Game));
            }

            // The full factor breakdown is written only when AI logging is enabled.
            if (this.Game.AI.IsLogging)
            {
                logic.DebugLog("Call To Arms Join Decision");
            }

            return logic;
        }

        #endregion
    }
}
