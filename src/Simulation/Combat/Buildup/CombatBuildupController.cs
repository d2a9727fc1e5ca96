/*
 * Runs the buildup phase before a battle, in which the attacking and defending sides take turns
 * picking an action (request a house to join, hire mercenaries, retreat or finish) until both
 * stop. Do drives the rounds and calls DoForSide for each side. DoForSide either waits for the
 * player through PlayerActionRequested and Game.BlockUntil or asks the AI, then
 * HandleSelectedAction applies the choice. UI code submits a choice through the public action
 * methods, which set SelectedAction and its parameter fields and then raise
 * IsPlayerActionSubmitted to release the wait. Each log line is raised through BuildupEventLogged,
 * and the loop blocks again until BuildupEventLogConsumed is called.
 */
#define LOG_FILE

using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Simulation.Combat.Logic;
using Telmetra.StarDynasties.Engine.Simulation.Morality;
using Telmetra.StarDynasties.Engine.Simulation.Military;
using Telmetra.StarDynasties.Engine.Simulation.Negotiation;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.UI;
using Telmetra.StarDynasties.Engine.Utility;
using Telmetra.StarDynasties.Engine.Views;
using System;
using System.Collections.Generic;

namespace Telmetra.StarDynasties.Engine.Simulation.Combat.Buildup {
    public class CombatBuildupController : DisposablePooledObject {
        /// <summary>
        /// Result shown with a logged event; NotApplicable is used for events with no success test
        /// and for every event of the side the player is not on.
        /// </summary>
        public enum SuccessResult {
            Success,
            Failure,
            NotApplicable
        }

        /// <summary>
        /// Pooled payload of BuildupEventLogged that owns LogText and disposes it on release, so
        /// listeners must be done with the text before they call BuildupEventLogConsumed.
        /// </summary>
        public class BuildupEventLoggedEventArgs : DisposablePooledObject {
            internal static BuildupEventLoggedEventArgs Get(LazyText logText, StarSystemView location, bool isPlayerEvent, bool isPlayerNext, SuccessResult result) {
                BuildupEventLoggedEventArgs args = Get(() => new BuildupEventLoggedEventArgs());
                args.LogText = logText;
                args.Location = location;
                args.IsPlayerEvent = isPlayerEvent;
                args.IsPlayerNext = isPlayerNext;
                args.Result = result;
                return args;
            }

            public LazyText LogText { get; private set; }
            public StarSystemView Location { get; private set; }
            public bool IsPlayerEvent { get; private set; }
            /// <summary>
            /// Set from the isRightHand value worked out in OnBuildupEventLogged.
            /// </summary>
            public bool IsPlayerNext { get; private set; }
            public SuccessResult Result { get; private set; }

            private BuildupEventLoggedEventArgs() { }

            protected override void OnRelease() {
                LogText.Dispose();
                LogText = null;
                Location = null;
            }
        }

        private static log4net.ILog Log = log4net.LogManager.GetLogger(typeof(CombatBuildupController));

        /// <summary>
        /// Number of defender turns still allowed once the attacker has launched; Do counts
        /// PostLaunchDefenderMovesRemaining down from this value.
        /// </summary>
        internal static int MaxDefenderActionsAfterLaunch = 4;

        private CombatDom CombatDom;
        private RelationshipsDom RelationshipsDom;
        private KinshipDom KinshipDom;
        private CombatPlan Plan;
        /// <summary>
        /// Set by StartBuildup; Do blocks on it before the first log line when the player is hooked
        /// and leads one of the fleets.
        /// </summary>
        private bool IsPlayerReadyForBuildup;
        /// <summary>
        /// Passed by ref to Game.BlockUntil. DoForSide clears it at the start of each side's turn,
        /// and any player action method sets it again.
        /// </summary>
        private bool IsPlayerActionSubmitted;
        /// <summary>
        /// Cleared before each BuildupEventLogged raise and set by BuildupEventLogConsumed, which
        /// releases the block in OnBuildupEventLogged.
        /// </summary>
        private bool IsBuildupEventConsumed;
        /// <summary>
        /// Action for the side whose turn it is. JoinRequestLocation is read only for JoinRequest
        /// and HireMercsUnits only for HireMercs.
        /// </summary>
        private BuildupActionType SelectedAction;
        private StarSystem JoinRequestLocation;
        private int HireMercsUnits;
        /// <summary>
        /// Callbacks queued by other buildup logic; TriggerPostSurpriseActions runs them once, in
        /// order.
        /// </summary>
        private List<Action> PostSurpriseActionList = new List<Action>();

        internal static CombatBuildupController Get(CombatPlan plan) {
            CombatBuildupController controller = Get(() => new CombatBuildupController());
            controller.CombatDom = plan.Game.Domains.Get<CombatDom>();
            controller.RelationshipsDom = plan.Game.Domains.Get<RelationshipsDom>();
            controller.KinshipDom = plan.Game.Domains.Get<KinshipDom>();
            controller.Plan = plan;
            controller.IsPlayerFleetLeader = plan.AttackingFleet.FleetLeadingHouse.IsPlayerHouse() || plan.DefendingFleet.FleetLeadingHouse.IsPlayerHouse();
            controller.IsPlayerReadyForBuildup = false;
            // Starts true so IsWaitingForPlayerAction reads false until DoForSide clears it for a
            // turn.
            controller.IsPlayerActionSubmitted = true;
            controller.HasAttackerLaunched = false;
            controller.PostLaunchDefenderMovesRemaining = MaxDefenderActionsAfterLaunch;
            // Both views receive this controller, so they are created after the fields above are
            // set; OnRelease disposes them.
            controller.AttackingFleetView = FleetView.Get(plan.AttackingPlan, controller);
            controller.DefendingFleetView = FleetView.Get(plan.DefendingPlan, controller);

            return controller;
        }


        protected override void OnRelease() {
            base.OnRelease();
            CombatDom = null;
            RelationshipsDom = null;
            KinshipDom = null;
            Plan = null;
            JoinRequestLocation = null;
            PostSurpriseActionList.Clear();
            AttackingFleetView.Dispose();
            AttackingFleetView = null;
            DefendingFleetView.Dispose();
            DefendingFleetView = null;

            // Dropping subscribers keeps a reused pooled instance from raising events into
            // listeners of an earlier combat.
            PlayerActionRequested = null;
            BuildupEnded = null;
            BuildupEventLogged = null;
        }



        public bool IsPlayerFleetLeader { get; private set; }
        public FleetView AttackingFleetView { get; private set; }
        public FleetView DefendingFleetView { get; private set; }
        public bool HasAttackerLaunched { get; private set; }
        public int PostLaunchDefenderMovesRemaining { get; private set; }
        
        public event Action PlayerActionRequested = null;
        public bool IsWaitingForPlayerAction { get { return !IsPlayerActionSubmitted; } }
        public bool PlayerCanRetreat { get { return CombatDom.RevisedCombatBuildup.CanRetreat(PlayerPlan); } }
        public bool PlayerCanRequest { get { return CombatDom.RevisedCombatBuildup.JoinRequest.CanRequest(PlayerPlan); } }
        public bool HasAttackerSurprise { get { return Plan.AttackingPlan.HasSurprise; } }
        public FleetStrength MercUnitStrength { get { return PlayerPlan.Fleet.CalculateEffectiveMercenaryStrength(MercenaryHire.UnitStrength); } }
        private Game Game { get { return Plan.Game; } }
        /// <summary>
        /// The player's side is the attacker when the attacking fleet's leading house is the
        /// player's, and otherwise the defender, even when the player leads neither fleet.
        /// </summary>
        private CombatPlanForSide PlayerPlan { get { return Plan.AttackingFleet.FleetLeadingHouse.IsPlayerHouse() ? Plan.AttackingPlan : Plan.DefendingPlan; } }

        public event Action BuildupEnded;
        public event Action<BuildupEventLoggedEventArgs> BuildupEventLogged;

        private CombatBuildupController() { }

        /// <summary>
        /// Releases the wait at the start of Do.
        /// </summary>
        public void StartBuildup() {
            IsPlayerReadyForBuildup = true;
        }

        /// <summary>
        /// Ends the player's side; DoForSide then returns false for it, and for an attacker
        /// HandleSelectedAction treats this as the launch.
        /// </summary>
        public void FinishBuildup() {
            SelectedAction = BuildupActionType.FinishBuildup;
            IsPlayerActionSubmitted = true;
        }

        public void GetJoinText(StarSystemView location, LazyText text, LazyText tooltip) {
            CombatDom.RevisedCombatBuildup.JoinRequest.GetJoinText(this, PlayerPlan, location.StarSystem, text, tooltip);
        }

        public void GetDiscoveryPrediction(StarSystemView location, LazyText text, LazyText tooltip) {
            CombatDom.RevisedCombatBuildup.BetraySurprise.AppendDiscoveryPrediction(PlayerPlan, location.StarSystem.RulingHouse, text, tooltip);
        }

        public void JoinRequest(StarSystemView location) {
            SelectedAction = BuildupActionType.JoinRequest;
            JoinRequestLocation = location.StarSystem;
            IsPlayerActionSubmitted = true;
        }

        /// <summary>
        /// An attacker pays AttackerActionCost once on top of the per-unit price. For example, 3
        /// units cost 3 × UnitCost + AttackerActionCost for an attacker and 3 × UnitCost for a
        /// defender. Zero units passes the check.
        /// </summary>
        public CostView GetMercCost(int units) {
            if(units < 0) {
                throw new ArgumentException("units cannot be less than zero");
            }

            if(PlayerPlan.IsAttacker) {
                return new CostView(Game, MercenaryHire.UnitCost * units + MercenaryHire.AttackerActionCost);

            } else {
                return new CostView(Game, MercenaryHire.UnitCost * units);
            }
        }

        /// <summary>
        /// Only negative counts throw; zero passes.
        /// </summary>
        public void HireMercs(int units) {
            if(units < 0) {
                throw new ArgumentException("Cannot hire zero or less mercenary units");
            }
            SelectedAction = BuildupActionType.HireMercs;
            HireMercsUnits = units;
            IsPlayerActionSubmitted = true;
        }

        /// <summary>
        /// Checked here so that an invalid retreat throws in the calling code instead of in the
        /// simulation loop.
        /// </summary>
        public void Retreat() {
            if(!PlayerCanRetreat) {
                throw new InvalidOperationException("Player cannot retreat");
            }
            SelectedAction = BuildupActionType.Retreat;
            IsPlayerActionSubmitted = true;
        }

        public void BuildupEventLogConsumed() {
            IsBuildupEventConsumed = true;
        }
        
        /// <summary>
        /// Runs the whole buildup in rounds until both sides stop. In each round the defender moves
        /// first, unless the attacker has surprise; with surprise the defender never moves and only
        /// attacker turns run. HasAttackerSurprise is read on every pass, so a change made during a
        /// turn takes effect at the next check.
        /// </summary>
        internal void Do(bool playerHooked) {
            if(playerHooked && IsPlayerFleetLeader) {
                Game.BlockUntil(ref IsPlayerReadyForBuildup, "Player is ready for buildup");
            }

            OnBuildupEventLogged(true, false, "Combat.BuildupLog.Attack", Plan.AttackingFleet.FleetLeader, Plan.CombatContext.StarSystem);

            bool runDefender = true;
            bool runAttacker = true;
            // Example: the attacker finishes in round 1, and HasAttackerLaunched becomes true
            // after that round's defender move. The defender then moves in rounds 2 to 5 while the
            // counter falls from 4 to 0, unless it stops earlier itself.
            while(runAttacker || (runDefender && !HasAttackerSurprise)) {
                if(!HasAttackerSurprise && runDefender) {
                    runDefender = DoForSide(Plan.DefendingPlan);

                    // Only turns taken after the launch count against
                    // MaxDefenderActionsAfterLaunch.
                    if(HasAttackerLaunched) {
                        PostLaunchDefenderMovesRemaining--;
                        if(PostLaunchDefenderMovesRemaining == 0) {
                            runDefender = false;
                        }
                    }
                }

                if(runAttacker) {
                    runAttacker = DoForSide(Plan.AttackingPlan);

                    // A retreating attacker also ends the defender's turns; the attacker's own
                    // DoForSide has already returned false.
                    if(Plan.AttackingPlan.Fleet.IsRetreating) {
                        runDefender = false;
                    }
                }

            }
            // Listeners hear that the buildup ended only when the player leads one of the fleets.
            if(IsPlayerFleetLeader && BuildupEnded != null) {
                BuildupEnded();
            }

        }

        /// <summary>
        /// Each overload funnels into the SuccessResult version. A bool maps to Success or Failure,
        /// a missing result becomes NotApplicable, a missing star system becomes null and a missing
        /// outcome list becomes an empty list.
        /// </summary>
        internal void OnBuildupEventLogged(bool isAttacker, bool isControlSwitch, string key, object val0 = null, object val1 = null, object val2 = null, object val3 = null, object val4 = null) {
            OnBuildupEventLogged(isAttacker, isControlSwitch, SuccessResult.NotApplicable, null, MemoryHelper.EmptyList<MoralActOutcome>(), key, val0, val1, val2, val3, val4);
        }

        internal void OnBuildupEventLogged(bool isAttacker, bool isControlSwitch, bool isSuccess, string key, object val0 = null, object val1 = null, object val2 = null, object val3 = null, object val4 = null) {
            OnBuildupEventLogged(isAttacker, isControlSwitch, isSuccess ? SuccessResult.Success : SuccessResult.Failure, null, MemoryHelper.EmptyList<MoralActOutcome>(), key, val0, val1, val2, val3, val4);
        }

        internal void OnBuildupEventLogged(bool isAttacker, bool isControlSwitch, bool isSuccess, StarSystem starSystem, string key, object val0 = null, object val1 = null, object val2 = null, object val3 = null, object val4 = null) {
            OnBuildupEventLogged(isAttacker, isControlSwitch, isSuccess ? SuccessResult.Success : SuccessResult.Failure, starSystem, MemoryHelper.EmptyList<MoralActOutcome>(), key, val0, val1, val2, val3, val4);
        }

        internal void OnBuildupEventLogged(bool isAttacker, bool isControlSwitch, StarSystem starSystem, IList<MoralActOutcome> outcomeList, string key, object val0 = null, object val1 = null, object val2 = null, object val3 = null, object val4 = null) {
            OnBuildupEventLogged(isAttacker, isControlSwitch, SuccessResult.NotApplicable, starSystem, outcomeList, key, val0, val1, val2, val3, val4);
        }

        internal void OnBuildupEventLogged(bool isAttacker, bool isControlSwitch, bool isSuccess, StarSystem starSystem, IList<MoralActOutcome> outcomeList, string key, object val0 = null, object val1 = null, object val2 = null, object val3 = null, object val4 = null) {
            OnBuildupEventLogged(isAttacker, isControlSwitch, isSuccess ? SuccessResult.Success : SuccessResult.Failure, starSystem, outcomeList, key, val0, val1, val2, val3, val4);
        }

        /// <summary>
        /// Builds one colored, indented log line with optional moral-outcome icons, raises
        /// BuildupEventLogged and blocks until the UI consumes it. Nothing is built unless the
        /// player leads a fleet and a listener is attached.
        /// </summary>
        internal void OnBuildupEventLogged(bool isAttacker, bool isControlSwitch, SuccessResult result, StarSystem starSystem, IList<MoralActOutcome> outcomeList, string key, object val0 = null, object val1 = null, object val2 = null, object val3 = null, object val4 = null) {

            if(IsPlayerFleetLeader && BuildupEventLogged != null) {
                LazyText logText = LazyText.Get();
                // The positive color is used only for attacker events while the player attacks.
                // Every defender event gets the negative color, including a defending player's own
                // events.
                if(isAttacker && PlayerPlan.IsAttacker) {
                    logText.AppendInColor(ColorLibrary.Positive, "- <indent=4em>");
                } else {
                    logText.AppendInColor(ColorLibrary.Negative, "- <indent=4em>");
                }

                using(LazyText segment = Game.GetText(key, val0, val1, val2, val3, val4)) {
                    logText.Append(segment);
                }

                // For each of the four act types, the absolute strengths are summed and one icon
                // is appended per point, grouped by type. For example, ThouShaltNot outcomes of
                // strength -2 and 1 give three ThouShaltNot icons. Other act types add nothing.
                if(outcomeList.Count > 0) {
                    int ammoneeds = 0;
                    int nosteals = 0;
                    int favours = 0;
                    int thoushalts = 0;
                    int balance = 0;
                    for(int i = 0; i < outcomeList.Count; i++) {
                        if(outcomeList[i].ActType == MoralActType.ThouShaltNot) {
                            ammoneeds += Math.Abs(outcomeList[i].Strength);
                        } else if(outcomeList[i].ActType == MoralActType.ThouShalt) {
                            thoushalts += Math.Abs(outcomeList[i].Strength);
                        } else if(outcomeList[i].ActType == MoralActType.Crime) {
                            nosteals += Math.Abs(outcomeList[i].Strength);
                        } else if(outcomeList[i].ActType == MoralActType.Favour) {
                            favours += Math.Abs(outcomeList[i].Strength);
                        }
                    }

                    // When every counted strength is zero, one balance icon is shown instead.
                    if(ammoneeds == 0 && thoushalts == 0 && nosteals == 0 && favours == 0) {
                        balance = 1;
                    }

                    logText.Append(" ");
                    for(int i = 0; i < ammoneeds; i++) {
                        logText.Append(MoralActOutcomeView.ThouShaltNotElement);
                    }
                    for(int i = 0; i < nosteals; i++) {
                        logText.Append(MoralActOutcomeView.CrimeElement);
                    }
                    for(int i = 0; i < favours; i++) {
                        logText.Append(MoralActOutcomeView.FavourElement);
                    }
                    for(int i = 0; i < thoushalts; i++) {
                        logText.Append(MoralActOutcomeView.ThouShaltElement);
                    }
                    for(int i = 0; i < balance; i++) {
                        logText.Append(MoralActOutcomeView.BalanceElement);
                    }
                }
                logText.Append("</indent>");

                // isRightHand becomes IsPlayerNext. An attacker event with surprise gives true
                // when the player attacks; without surprise, a control-switch event inverts that
                // answer. A defender event before launch gives true when the player's attacker
                // flag equals isControlSwitch, so a defending player with a plain event gets true.
                // After launch, defender events give true only for a defending player.
                bool isRightHand;
                if(isAttacker) {
                    if(HasAttackerSurprise) {
                        isRightHand = PlayerPlan.IsAttacker;
                    } else {
                        isRightHand = PlayerPlan.IsAttacker == !isControlSwitch;
                    }
                } else {
                    if(!HasAttackerLaunched) {
                        isRightHand = PlayerPlan.IsAttacker == isControlSwitch;
                    } else {
                        isRightHand = !PlayerPlan.IsAttacker;
                    }
                }
                // Reset before raising so that a consume left over from an earlier event cannot
                // release this wait.
                IsBuildupEventConsumed = false;
                // The args, and with them logText, are released when the using block ends, which
                // is after the UI has signalled consumption.
                using(BuildupEventLoggedEventArgs e = BuildupEventLoggedEventArgs.Get(logText, Game.ViewManager.GetView<StarSystemView>(starSystem), isAttacker == PlayerPlan.IsAttacker, isRightHand, isAttacker == PlayerPlan.IsAttacker ? result : SuccessResult.NotApplicable)) {
                    BuildupEventLogged(e);
                    Game.BlockUntil(ref IsBuildupEventConsumed, "Buildup Event Consumed");
                }
            }
        }

        /// <summary>
        /// Plays one turn for a side. The player chooses when the side is led by the player's house
        /// and someone listens to PlayerActionRequested; otherwise the AI chooses. Returns false
        /// once the side finishes or retreats, which Do uses to stop scheduling that side.
        /// </summary>
        private bool DoForSide(CombatPlanForSide planForSide) {
            using(PooledList<House> addableHouses = planForSide.GetAddableHouses()) {
                Log.Debug("Houses that can be added by " + planForSide.House + ": " + addableHouses.ToSeriesSentencePart());
                // Every house from GetAddableHouses must pass Fleet.CanAdd; a house that fails
                // throws, with the reason collected by a second CanAdd call into LT.
                for(int i = 0; i < addableHouses.Count; i++) {
                    if(!planForSide.Fleet.CanAdd(addableHouses[i], null)) {
                        using(LazyText LT = LazyText.Get()) {
                            planForSide.Fleet.CanAdd(addableHouses[i], LT);
                            throw new Exception("Actually, " + addableHouses[i] + " CANNOT be added to the fleet: " + LT.ToString());
                        }
                    }
                }

                IsPlayerActionSubmitted = false;
                if(planForSide.Fleet.FleetLeadingHouse.IsPlayerHouse() && PlayerActionRequested != null) {
                    SelectedAction = BuildupActionType.FinishBuildup;
                    PlayerActionRequested();
                    Game.BlockUntil(ref IsPlayerActionSubmitted, "Player has submitted a fleet buildup action");
                }
                // Still false when the player does not lead this side or no listener is attached,
                // so the AI acts even for a player-led fleet that has no listener.
                if(!IsPlayerActionSubmitted) {
                    // The AI's choice is copied into the controller fields before the action is
                    // disposed at the end of the using block.
                    using(BuildupAction action = CombatDom.RevisedCombatBuildup.AI.Select(planForSide, addableHouses)) {
                        SelectedAction = action.ActionType;
                        JoinRequestLocation = action.JoinRequestLocation;
                        HireMercsUnits = action.HireMercsUnits;
                    }
                }

                HandleSelectedAction(planForSide);

                return SelectedAction != BuildupActionType.FinishBuildup && SelectedAction != BuildupActionType.Retreat;
            }
        }

        /// <summary>
        /// A defender's FinishBuildup does nothing here beyond ending its turns.
        /// </summary>
        private void HandleSelectedAction(CombatPlanForSide planForSide) {
            if(SelectedAction == BuildupActionType.JoinRequest) {
                CombatDom.RevisedCombatBuildup.JoinRequest.Request(this, planForSide, JoinRequestLocation.RulingHouse);
            } else if(SelectedAction == BuildupActionType.HireMercs) {
                CombatDom.RevisedCombatBuildup.MercenaryHire.Hire(this, planForSide, HireMercsUnits);
            } else if(SelectedAction == BuildupActionType.Retreat) {
                planForSide.Fleet.IsRetreating = true;
                CombatDom.RevisedCombatBuildup.BetraySurprise.Retreated(this, planForSide);
            } else if(SelectedAction == BuildupActionType.FinishBuildup && planForSide.IsAttacker) {
                // Logged as a control switch, which inverts the placement worked out in
                // OnBuildupEventLogged for attacker events without surprise.
                OnBuildupEventLogged(planForSide.IsAttacker, true, "Combat.BuildupLog.AttackLaunched", planForSide.Fleet.FleetLeader);
                // From here on, Do counts down the defender's remaining moves.
                HasAttackerLaunched = true;
                if(planForSide.HasSurprise) {
                    CombatDom.RevisedCombatBuildup.BetraySurprise.SurpriseLaunch(this, planForSide);
                }
            }
        }
        internal void QueuePostSurpriseAction(Action action) {
            PostSurpriseActionList.Add(action);
        }

        /// <summary>
        /// Runs queued actions in order and then empties the queue. Count is read again on each
        /// pass, so an action queued while this loop runs is also run.
        /// </summary>
        internal void TriggerPostSurpriseActions() {
            for(int i = 0; i < PostSurpriseActionList.Count; i++) {
                PostSurpriseActionList[i]();
            }
            PostSurpriseActionList.Clear();
        }
    }
}
