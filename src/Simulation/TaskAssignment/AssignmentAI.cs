/*
 * Picks, for one house, which of its members should start, relocate or stop assignments, by
 * ranking candidate moves on utility and taking them greedily. Assign, AppendAllPossibleActions
 * and Analyze each gather the house's possible assignees and its unassigned valid assignments,
 * then build pooled Candidate objects. The three Add methods share currList:
 * AddChangeAssigneeLocationActions fills it with one entry per member, so it must run before
 * AddTriggerAssignmentActions, which reads it by member index, and before
 * AddStopAssignmentActions. Act sorts the candidates by utility, executes the best positive one or
 * appends it to a plan text, and drops candidates that conflict with it until none with positive
 * utility remain.
 */
using log4net;

using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.EconomySys;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Utility;

using System;
using System.Collections.Generic;

namespace Telmetra.StarDynasties.Engine.Simulation.TaskAssignment {
    internal class AssignmentAI {
        private static readonly ILog Log = LogManager.GetLogger(typeof(AssignmentAI));

        private readonly Game Game;
        private readonly AssignmentDom AssignmentDom;

        /// <summary>
        /// One shared comparer instance, used by both Analyze and Act to sort candidates from
        /// highest to lowest utility.
        /// </summary>
        private readonly CandidatesByUtilityDescComparer CandidatesByUtilityDesc = new CandidatesByUtilityDescComparer();

        public AssignmentAI(Game game) {
            Game = game;

            // The domain is looked up once here and reused for every house, so every later call
            // goes through this cached reference.
            AssignmentDom = Game.Domains.Get<AssignmentDom>();
        }

        /// <summary>
        /// With showPlan null the chosen moves are really applied. With a LazyText the same choices
        /// are only written into it, and the leader's action points and wealth are restored at the
        /// end of Act.
        /// </summary>
        public void Assign(House house, LazyText showPlan = null) {
            if (Log.IsDebugEnabled) Log.Debug("Assigning for " + house);

            Character leader = house.GetCurrentHead();

            // Gate for the whole pass: if the leader cannot afford a location change, no candidate
            // of any kind is built, including stops and triggers.
            if (AssignmentDom.ChangeAssigneeLocationCost.CanPay(leader)) {
                HouseAssignment houseAssignment = house.Get<HouseAssignment>();

                using (PooledList<Character> memberList = AssignmentDom.GetPossibleAssignees(house)) {
                    using (PooledList<Assignment> currList = PooledList<Assignment>.Get(memberList.Count)) {
                        using (PooledList<Assignment> mentList = AssignmentDom.GetUnassignedValidAI(house)) {
                            // Requested size covers a trigger for each unassigned assignment and
                            // member pair plus one per active assignment and member pair. For
                            // example, 3 unassigned assignments, 4 members and 2 active
                            // assignments give 3*4 + 2*4 = 20.
                            using (PooledList<Candidate> candidateList = PooledList<Candidate>.Get(mentList.Count * memberList.Count + houseAssignment.ActiveAssignmentList.Count * memberList.Count)) {
                                // Must come first: it appends one currList entry per member,
                                // possibly null, and the next two calls rely on currList[j]
                                // belonging to memberList[j].
                                AddChangeAssigneeLocationActions(memberList, currList, candidateList);

                                AddTriggerAssignmentActions(leader, memberList, currList, mentList, candidateList);

                                AddStopAssignmentActions(currList, candidateList);

                                Act(house, candidateList, showPlan);
                            }
                        }
                    }
                }
            }

            if (Log.IsDebugEnabled) Log.Debug("Assignment for " + house + " complete");
        }

        /// <summary>
        /// Builds the same candidate set as Assign but hands every candidate out as an
        /// ICharacterAction instead of choosing among them. Unlike Assign, it is not gated on the
        /// leader affording a location change.
        /// </summary>
        public void AppendAllPossibleActions(House house, IList<ICharacterAction> actionList) {
            Character leader = house.GetCurrentHead();
            HouseAssignment houseAssignment = house.Get<HouseAssignment>();

            using (PooledList<Character> memberList = AssignmentDom.GetPossibleAssignees(house)) {
                using (PooledList<Assignment> currList = PooledList<Assignment>.Get(memberList.Count)) {
                    using (PooledList<Assignment> mentList = AssignmentDom.GetUnassignedValidAI(house)) {
                        using (PooledList<Candidate> candidateList = PooledList<Candidate>.Get(mentList.Count * memberList.Count + houseAssignment.ActiveAssignmentList.Count * memberList.Count)) {
                            AddChangeAssigneeLocationActions(memberList, currList, candidateList);

                            AddTriggerAssignmentActions(leader, memberList, currList, mentList, candidateList);

                            AddStopAssignmentActions(currList, candidateList);

                            for (int i = 0; i < candidateList.Count; i++) {
                                actionList.Add(candidateList[i].GetAsAction(Game));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Diagnostic pass that only logs the greedy ideal set of assignments; nothing is set, paid
        /// or triggered. Only trigger candidates are built, with no cost checks and a null previous
        /// assignment, so each utility is absolute rather than a gain over the member's current
        /// job.
        /// </summary>
        public void Analyze(House house) {
            Log.Debug("Analyzing possible assignments for " + house);

            Character leader = house.GetCurrentHead();
            HouseAssignment houseAssignment = house.Get<HouseAssignment>();

            using (PooledList<Character> memberList = AssignmentDom.GetPossibleAssignees(house)) {
                using (PooledList<Assignment> mentList = AssignmentDom.GetUnassignedValidAI(house)) {
                    using (PooledList<Candidate> candidateList = PooledList<Candidate>.Get(mentList.Count * memberList.Count)) {
                        for (int i = 0; i < mentList.Count; i++) {
                            for (int j = 0; j < memberList.Count; j++) {
                                if (mentList[i].CanBeAssignee(memberList[j])) {
                                    if (mentList[i].IsLocationSensitive) {
                                        if (mentList[i].CanMove(memberList[j]))
                                            candidateList.Add(GetCandidate(Candidate.ActionType.Trigger, mentList[i], memberList[j], AssigneeLocation.Moving, null));

                                        candidateList.Add(GetCandidate(Candidate.ActionType.Trigger, mentList[i], memberList[j], AssigneeLocation.NotMoving, null));
                                    } else {
                                        candidateList.Add(GetCandidate(Candidate.ActionType.Trigger, mentList[i], memberList[j], AssigneeLocation.Undefined, null));
                                    }
                                }
                            }
                        }

                        Sorting.QuickSort(candidateList, CandidatesByUtilityDesc);

                        Log.Debug("Enumerating ideal configuration of assignments:");
                        int ctr = 0;
                        // Greedy selection. The loop ends when the list is empty or the best
                        // remaining utility is zero or less. Each round removes at least the
                        // chosen candidate itself, because it matches its own assignee, so the
                        // loop always terminates.
                        while (candidateList.Count > 0 && candidateList[0].Utility > 0) {
                            Candidate cand = candidateList[0];
                            Assignment ment = cand.Assignment;

                            ctr++;

                            Log.Debug("#" + ctr + ": " + ment + ", assignee = " + cand.Assignee + ", loc = " + cand.AssigneeLocation + ", utility = " + cand.Utility);

                            // Walking backwards keeps RemoveAt from shifting entries that have not
                            // been checked yet. Removing everything for the same member or the
                            // same assignment makes sure each member and each assignment is picked
                            // at most once.
                            for (int i = candidateList.Count - 1; i >= 0; i--) {
                                if (candidateList[i].Assignee == cand.Assignee || candidateList[i].Assignment.IsSameAssignment(ment)) {
                                    candidateList[i].Dispose();
                                    candidateList.RemoveAt(i);
                                }
                            }
                        }

                        Log.Debug("Finished analysis");
                    }
                }
            }
        }

        /// <summary>
        /// Besides offering location toggles, this is where currList is filled in member order.
        /// Members with no current assignment still add a null entry so the indices stay aligned.
        /// </summary>
        private void AddChangeAssigneeLocationActions(IList<Character> memberList, IList<Assignment> currList, IList<Candidate> candidateList) {
            // If assigned, give option to change assignee location to current assignment
            for (int i = 0; i < memberList.Count; i++) {
                CharacterAssignment ca = memberList[i].Get<CharacterAssignment>();
                currList.Add(ca.CurrentAssignment);

                if (ca.CurrentAssignment != null && ca.CurrentAssignment.IsLocationSensitive && ca.CurrentAssignment.CanMove(memberList[i])) {
                    // Toggle to the other location: Moving becomes NotMoving, and anything else
                    // becomes Moving. Passing the current assignment as the previous one makes the
                    // utility equal the new-location value minus the present value.
                    AssigneeLocation loc = ca.CurrentAssignment.AssigneeLocation == AssigneeLocation.Moving ? AssigneeLocation.NotMoving : AssigneeLocation.Moving;
                    candidateList.Add(GetCandidate(Candidate.ActionType.ChangeLocation, ca.CurrentAssignment, memberList[i], loc, ca.CurrentAssignment));
                }
            }
        }

        /// <summary>
        /// Two cost checks apply: the base initial cost once for the leader, then each assignment's
        /// own cost. Each member the assignment accepts is offered once with Undefined location,
        /// or, for location-sensitive assignments, always NotMoving and also Moving when CanMove
        /// allows it. currList[j] is the previous assignment, so utility is the net gain over what
        /// member j does now.
        /// </summary>
        private void AddTriggerAssignmentActions(Character currentHead, IList<Character> memberList, IList<Assignment> currList, IList<Assignment> mentList, IList<Candidate> candidateList) {
            // If enough money, give option to change assign characters
            if (AssignmentDom.BaseInitialCost.CanPay(currentHead)) {
                for (int i = 0; i < mentList.Count; i++) {
                    if (mentList[i].GetCost().CanPay(currentHead)) {
                        for (int j = 0; j < memberList.Count; j++) {
                            if (mentList[i].CanBeAssignee(memberList[j])) {
                                if (mentList[i].IsLocationSensitive) {
                                    if (mentList[i].CanMove(memberList[j]))
                                        candidateList.Add(GetCandidate(Candidate.ActionType.Trigger, mentList[i], memberList[j], AssigneeLocation.Moving, currList[j]));

                                    candidateList.Add(GetCandidate(Candidate.ActionType.Trigger, mentList[i], memberList[j], AssigneeLocation.NotMoving, currList[j]));
                                } else {
                                    candidateList.Add(GetCandidate(Candidate.ActionType.Trigger, mentList[i], memberList[j], AssigneeLocation.Undefined, currList[j]));
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// One stop candidate per member with a current assignment, keeping that assignment's
        /// present location. GetCandidate negates its utility, so a stop only reaches the positive
        /// range when the current assignment is worth less than zero; a current utility of -2 gives
        /// the stop a utility of 2.
        /// </summary>
        private void AddStopAssignmentActions(IList<Assignment> currList, IList<Candidate> candidateList) {
            for (int i = 0; i < currList.Count; i++) {
                if (currList[i] != null) {
                    candidateList.Add(GetCandidate(Candidate.ActionType.Stop, currList[i], currList[i].Assignee, currList[i].AssigneeLocation, null));
                }
            }
        }

        /// <summary>
        /// Candidates are consumed in descending utility order. Each pass takes the head of the
        /// list, so the removal rules at the bottom of the loop decide which alternatives survive.
        /// </summary>
        private void Act(House house, IList<Candidate> candidateList, LazyText showPlan) {
            Character leader = house.GetCurrentHead();

            Sorting.QuickSort(candidateList, CandidatesByUtilityDesc);

            // Snapshot taken so that a planning run can undo the location-change payments it makes
            // below.
            int sp = leader.ActionPoints;
            float wealth = leader.Get<CharacterEconomy>().Wealth;

            while (candidateList.Count > 0 && candidateList[0].Utility > 0) {
                Candidate top = candidateList[0];
                Assignment topMent = top.Assignment;

                if (Game.AI.IsLogging) {
                    if (Log.IsDebugEnabled) Log.Debug("Next Highest Candidate: " + topMent + ", assignee = " + top.Assignee + ", loc = " + top.AssigneeLocation + ", utility = " + top.Utility.ToString("n2"));
                }

                if (top.Action == Candidate.ActionType.Trigger) {
                    // Breaks out of the whole loop rather than skipping. An unaffordable top
                    // trigger ends selection even if cheaper, lower-ranked candidates remain.
                    if (!topMent.GetCost().CanPay(leader)) break;

                    // The assignee and mode are set on the assignment only when not planning.
                    if (showPlan == null) {
                        topMent.SetAssignee(top.Assignee);
                        if (top.AssigneeLocation != AssigneeLocation.Undefined)
                            topMent.SetAssigneeLocation(top.AssigneeLocation);
                    }

                    if (showPlan != null)
                        showPlan.Append(Environment.NewLine + "Trigger ", topMent, " (", top.Assignee, ", ", top.AssigneeLocation, "), utility = " + top.Utility.ToString("n2"));
                    else {
                        // Telemetry is recorded only for real triggers. Undefined locations count
                        // toward the trigger total but toward neither location counter.
                        Game.Telemetry.IncrementCounter("Assignments - Triggered", topMent.Name);
                        if (top.AssigneeLocation == AssigneeLocation.Moving) {
                            Game.Telemetry.IncrementCounter("Assignments - Initial AssigneeLocation", "Moving");
                        } else if (top.AssigneeLocation == AssigneeLocation.NotMoving) {
                            Game.Telemetry.IncrementCounter("Assignments - Initial AssigneeLocation", "Not Moving");
                        }

                        // When an event is already being resolved the assignment runs directly;
                        // otherwise the work is passed to ResolveEvent as a delegate. topMent is
                        // declared inside the loop, so each lambda captures its own assignment.
                        if (Game.Events.IsEventInProgress) {
                            topMent.Do();
                        } else {
                            Game.Events.ResolveEvent(() => topMent.Do());
                        }
                    }
                } else if (top.Action == Candidate.ActionType.ChangeLocation) {
                    if (!AssignmentDom.ChangeAssigneeLocationCost.CanPay(leader)) break;

                    // The cost is paid even in planning mode; the restore of action points and
                    // wealth after the loop is what undoes it there.
                    AssignmentDom.ChangeAssigneeLocationCost.Pay(leader);

                    if (showPlan != null)
                        showPlan.Append(Environment.NewLine + "Change Location of ", topMent, " (", topMent.Assignee, ", -> ", top.AssigneeLocation, "), utility = " + top.Utility.ToString("n2"));
                    else if (Game.Events.IsEventInProgress)
                        topMent.SetAssigneeLocation(top.AssigneeLocation);
                    else
                        Game.Events.ResolveEvent(() => topMent.SetAssigneeLocation(top.AssigneeLocation));
                } else {
                    if (showPlan != null)
                        showPlan.Append(Environment.NewLine + "Stop ", topMent, " (", topMent.Assignee, ", ", topMent.AssigneeLocation, "), utility = ", top.Utility);
                    else if (Game.Events.IsEventInProgress)
                        topMent.Stop(false);
                    else
                        Game.Events.ResolveEvent(() => topMent.Stop(false));
                }

                // After a trigger or a location change, every candidate for the same member or the
                // same assignment is discarded, the chosen one included. After a stop only the
                // stop itself goes, so the freed member's trigger candidates stay with the
                // utilities computed earlier.
                if (top.Action != Candidate.ActionType.Stop) {
                    // Clean up all unneeded candidates (for char, assignment, char loc)
                    for (int i = candidateList.Count - 1; i >= 0; i--) {
                        if (candidateList[i].Assignee == top.Assignee || candidateList[i].Assignment.IsSameAssignment(topMent)) {
                            candidateList[i].Dispose();
                            candidateList.RemoveAt(i);
                        }
                    }
                } else {
                    candidateList[0].Dispose();
                    candidateList.RemoveAt(0);
                }
            }

            // Only the planning path restores the snapshot; a real run keeps whatever was spent.
            if (showPlan != null) {
                leader.SetActionPoints(sp);
                leader.Get<CharacterEconomy>().SetWealth(wealth);
            }
        }

        /// <summary>
        /// Utility is the value of the proposed state minus the value of prevAssignment in its
        /// current assignee and location, or minus zero when there is none. Stops use the negated
        /// value of the assignment as it stands.
        /// </summary>
        private Candidate GetCandidate(Candidate.ActionType action, Assignment assignment, Character assignee, AssigneeLocation assigneeLocation, Assignment prevAssignment) {
            float util;
            if (action == Candidate.ActionType.Stop) {
                util = -1 * assignment.GetUtility(assignee, assigneeLocation);
            } else {
                // For example, a new assignment worth 5 for this member, replacing a current one
                // worth 3, gives a candidate utility of 2.
                util = assignment.GetUtility(assignee, assigneeLocation) - (prevAssignment == null ? 0 : prevAssignment.GetUtility(prevAssignment.Assignee, prevAssignment.AssigneeLocation));
            }

            if (Game.AI.IsLogging) {
                if (Log.IsDebugEnabled) {
                    if (action == Candidate.ActionType.Trigger)
                        Log.Debug("Candidate (Trigger): " + assignment + ", assignee = " + assignee + ", loc = " + assigneeLocation + ", stops = " + prevAssignment + ", utility = " + util);
                    else if (action == Candidate.ActionType.ChangeLocation)
                        Log.Debug("Candidate (Change): " + assignment + ", assignee = " + assignee + ", switch loc to = " + assigneeLocation + ", utility = " + util);
                    else
                        Log.Debug("Candidate (Stop): " + assignment + ", assignee = " + assignee + ", loc = " + assigneeLocation + ", utility = " + util);
                }
            }

            return Candidate.Get(action, assignment, assignee, assigneeLocation, util);
        }

        /// <summary>
        /// Pooled record of one proposed move and its score. Get overwrites every field because
        /// instances are reused from the pool instead of being constructed fresh.
        /// </summary>
        private class Candidate : DisposablePooledObject {
            public static Candidate Get(ActionType action, Assignment assignment, Character assignee, AssigneeLocation assigneeLocation, float utility) {
                Candidate c = Get<Candidate>(delegate() { return new Candidate(); }, 128);
                c.Action = action;
                c.Assignment = assignment;
                c.Assignee = assignee;
                c.AssigneeLocation = assigneeLocation;
                c.Utility = utility;

                return c;
            }

            public Assignment Assignment { get; private set; }

            public Character Assignee { get; private set; }

            public AssigneeLocation AssigneeLocation { get; private set; }

            public float Utility { get; private set; }

            public ActionType Action { get; private set; }

            private Candidate() { }

            /// <summary>
            /// Only the object references are cleared on release; Action, AssigneeLocation and
            /// Utility keep their old values until the next Get overwrites them.
            /// </summary>
            protected override void OnRelease() {
                base.OnRelease();

                Assignment = null;
                Assignee = null;
            }

            /// <summary>
            /// Any action other than ChangeLocation or Trigger is wrapped as a StopAction.
            /// </summary>
            public ICharacterAction GetAsAction(Game game) {
                if (Action == ActionType.ChangeLocation) {
                    return new ChangeLocationAction(game, this);
                } else if (Action == ActionType.Trigger) {
                    return new TriggerAction(game, this);
                } else {
                    return new StopAction(game, this);
                }
            }

            /// <summary>
            /// Shared base for the three wrappers. The acting character is the current head of the
            /// assignment's house at the moment the wrapper is built.
            /// </summary>
            private abstract class CandidateAction : CharacterAction {
                protected readonly Candidate Candidate;

                public CandidateAction(Game game, Candidate candidate)
                    : base(game, candidate.Assignment.House.GetCurrentHead()) {
                    Candidate = candidate;
                }
            }

            private class ChangeLocationAction : CandidateAction {
                public override string Name {
                    get { return "Assignment.MoveAction"; }
                }

                public ChangeLocationAction(Game game, Candidate candidate) : base(game, candidate) { }

                /// <summary>
                /// Applies only the new location. Act, by contrast, pays ChangeAssigneeLocationCost
                /// before taking the same step.
                /// </summary>
                public override void Do() {
                    Candidate.Assignment.SetAssigneeLocation(Candidate.AssigneeLocation);
                }

                protected override string GetTitleScriptKey(Entity context) { return GetScriptKey() + ".Title"; }

                protected override Dictionary<string, object> GetTextParameterDictionary() {
                    Dictionary<string, object> parms = base.GetTextParameterDictionary();
                    parms["Assignment"] = Candidate.Assignment;
                    parms["Assignee"] = Candidate.Assignment.Assignee;
                    parms["StarSystem"] = Candidate.Assignment.GetTargetLocation();
                    parms["HomeSystem"] = Candidate.Assignment.House.HomeSystem;
                    return parms;
                }

                /// <summary>
                /// The key depends on the assignment's present location, not on the candidate's
                /// target. A Moving assignment gives Stay if it is variable-location and the
                /// assignee is at the home system, otherwise Recall. Otherwise it gives
                /// FollowWhenNecessary if it is variable-location and the assignee is at the
                /// target, otherwise Send.
                /// </summary>
                private string GetScriptKey() {
                    if (Candidate.Assignment.AssigneeLocation == AssigneeLocation.Moving) {
                        if (Candidate.Assignment.IsVariableLocation && Candidate.Assignment.Assignee.Location == Candidate.Assignment.House.HomeSystem)
                            return "Assignment.MoveAction.Stay";
                        else
                            return "Assignment.MoveAction.Recall";
                    } else {
                        if (Candidate.Assignment.IsVariableLocation && Candidate.Assignment.Assignee.Location == Candidate.Assignment.GetTargetLocation())
                            return "Assignment.MoveAction.FollowWhenNecessary";
                        else
                            return "Assignment.MoveAction.Send";
                    }
                }
            }

            private class TriggerAction : CandidateAction {
                public override string Name {
                    get { return Candidate.Assignment.Name; }
                }

                public TriggerAction(Game game, Candidate candidate) : base(game, candidate) { }

                public override LazyText GetTitle(Entity context, bool forceVisibility) {
                    // Always asks the base for a visible title by passing true whatever
                    // forceVisibility says, then appends the assignee's name and the proposed
                    // location.
                    return base.GetTitle(context, true).Append(" (", Candidate.Assignee.GetName(true), ", ", Candidate.AssigneeLocation.ToString(), ")");
                }

                /// <summary>
                /// Same order as the trigger path in Act: set the assignee, set the location unless
                /// it is Undefined, then run the assignment.
                /// </summary>
                public override void Do() {
                    Candidate.Assignment.SetAssignee(Candidate.Assignee);
                    if (Candidate.AssigneeLocation != AssigneeLocation.Undefined) Candidate.Assignment.SetAssigneeLocation(Candidate.AssigneeLocation);
                    Candidate.Assignment.Do();
                }

                protected override Dictionary<string, object> GetTextParameterDictionary() {
                    Dictionary<string, object> parms = base.GetTextParameterDictionary();
                    Candidate.Assignment.Populate(parms);
                    return parms;
                }
            }

            private class StopAction : CandidateAction {
                public override string Name {
                    get { return "Assignment.StopAction"; }
                }

                public StopAction(Game game, Candidate candidate) : base(game, candidate) { }

                public override void Do() {
                    Candidate.Assignment.Stop(false);
                }

                /// <summary>
                /// Reads the assignee from the assignment itself, which is the member who is being
                /// stopped.
                /// </summary>
                protected override Dictionary<string, object> GetTextParameterDictionary() {
                    Dictionary<string, object> parms = base.GetTextParameterDictionary();
                    parms["Assignment"] = Candidate.Assignment;
                    parms["Assignee"] = Candidate.Assignment.Assignee;
                    return parms;
                }
            }

            public enum ActionType {
                Trigger, ChangeLocation, Stop
            }
        }

        /// <summary>
        /// Sorts in descending order of utility. Equal utilities compare as 0, and any pair
        /// involving NaN falls through to 0 as well, so their relative order is left to
        /// Sorting.QuickSort.
        /// </summary>
        private class CandidatesByUtilityDescComparer : IComparer<Candidate> {
            public int Compare(Candidate x, Candidate y) {
                if (x.Utility > y.Utility) return -1;
                if (x.Utility < y.Utility) return 1;
                return 0;
            }
        }
    }
}
