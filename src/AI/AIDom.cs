/*
 * Runs the computer-controlled characters. Role-specific action trees are built once, reset by
 * InitialReset, and driven by Act, which alternates negotiation and action selection until the
 * actor is done for the turn. ChooseAction records trees whose selection fails, and IntegrityCheck
 * later reports those records together with the character's execution logs for the current tick.
 * MakeDecision picks one choice of a Decision at random, in proportion to computed weights, and
 * GetCopyFilteredToBestChoices trims a large Decision down to its highest-weighted choices. The
 * remaining methods list, analyze, visualize or queue actions for inspection, each starting from a
 * context that holds the actor under "Actor".
 */
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.AI.ActionTree;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.AI.Common;
using Telmetra.StarDynasties.Engine.Diagnostics;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.RevisedTutorial;
using Telmetra.StarDynasties.Engine.Simulation.Negotiation;
using Telmetra.StarDynasties.Engine.Simulation.TaskAssignment;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Utility;
using Telmetra.StarDynasties.Engine.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Telmetra.StarDynasties.Engine.AI {

    public class AIDom : IIntegrityChecker {

        /// <summary>
        /// Context key under which a choice's MoralActOutcomes is stored before that choice's
        /// weight node is evaluated, in both MakeDecision and GetCopyFilteredToBestChoices.
        /// </summary>
        internal const string ChoiceOutcomesKey = "MoralActOutcomesFromChoice";
        /// <summary>
        /// Upper bound on the choices a filtered Decision keeps, unless the DoNotFilter choices
        /// alone already exceed it.
        /// </summary>
        private const int MaxChoicesInFilteredDecision = 4;

        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(AIDom));

        internal readonly StoryModeDecision StoryModeDecision;
        /// <summary>
        /// Role trees are built once in the constructor and reset together by InitialReset.
        /// </summary>
        internal readonly ActionTreeNode LeaderAI;
        internal readonly ActionTreeNode RulerAI;
        internal readonly ActionTreeNode NobleAI;
        internal readonly ActionTreeNode MemberAI;
        internal readonly ActionTreeNode RulingMemberAI;

        internal AITelemetry Telemetry { get; private set; }
        internal ActionTreeLogger ActionTreeLogger { get; private set; }
        internal AIPerformanceAnalyzer PerformanceAnalyzer { get; private set; }

        /// <summary>
        /// ChooseAction adds to this on each failed selection, and only an exhaustive
        /// IntegrityCheck empties it, so records pile up across turns until such a check runs.
        /// </summary>
        private List<FailedAIRecord> FailedAIList = new List<FailedAIRecord>();
        private readonly Game Game;
        private NegotiationDom NegotiationDom;
        private AssignmentDom AssignmentDom;
        private GalaxyAI GalaxyAI;

        internal AIDom(Game game) {
            Game = game;

            // If this lookup yields null, Act repeats it before use.
            NegotiationDom = Game.Domains.Get<NegotiationDom>();
            AssignmentDom = Game.Domains.Get<AssignmentDom>();
            Telemetry = new AITelemetry(game);
            ActionTreeLogger = new ActionTreeLogger(game);
            PerformanceAnalyzer = new AIPerformanceAnalyzer(game);

            StoryModeDecision = new StoryModeDecision(game);
            LeaderAI = new ActAsLeader(Game);
            RulerAI = new ActAsRuler(Game);
            NobleAI = new ActAsNoble(Game);
            MemberAI = new ActAsMember(Game);
            RulingMemberAI = new ActAsRulingMember(Game);

            // Registration makes the game's integrity checker call IntegrityCheck on this
            // instance.
            Game.IntegrityChecker.AddIntegrityChecker(this);
        }

        /// <summary>
        /// Forwards to the logger, so this switch also decides whether IntegrityCheck has any
        /// execution logs to dump.
        /// </summary>
        public bool IsLogging {
            get { return ActionTreeLogger.IsLogging; }
            set { ActionTreeLogger.IsLogging = value; }
        }

        /// <summary>
        /// Only exhaustive checks report. Each failed record becomes one failure message with that
        /// character's AI logs for the current tick appended. The list is then cleared, so each
        /// failure is reported once.
        /// </summary>
        public void IntegrityCheck(IntegrityReport report) {
            if (report.IntegrityLevel == IntegrityLevel.Exhaustive && FailedAIList.Count > 0) {
                foreach (FailedAIRecord failedRecord in FailedAIList) {
                    StringBuilder message = new StringBuilder();
                    message.Append("AI for ");
                    message.Append(failedRecord.Character.ToString());
                    message.Append(" (");
                    message.Append(failedRecord.AI.GetType().Name);
                    message.Append(") - Execution returned failure");
                    IEnumerable<AILogNode> logs = ActionTreeLogger.GetExecutionLogs(failedRecord.Character, new WorldTime(Game.Galaxy.CurrentTime.Tick, 0));
                    if (logs.Any()) {
                        message.Append(", dumping all AI logs from this character this turn");
                        message.Append(Environment.NewLine + "----------- AI Log Start -----------");
                        foreach (AILogNode log in logs) {
                            message.Append(Environment.NewLine);
                            // Each node's text has its tags stripped, and its children follow on
                            // their own lines.
                            message.Append(new AILogNodeView(log).ToString());
                        }
                        message.Append(Environment.NewLine + "-----------  AI Log End  -----------");
                    } else {
                        message.Append(", no AI logs found");
                    }
                    report.AddFailure(message.ToString());
                }
                FailedAIList.Clear();
            }
        }

        /// <summary>
        /// Must run before Act, which reads GalaxyAI on every pass without a null check; it also
        /// resets all five role trees.
        /// </summary>
        public void InitialReset() {
            LeaderAI.Reset();
            RulerAI.Reset();
            NobleAI.Reset();
            MemberAI.Reset();
            RulingMemberAI.Reset();
            GalaxyAI = Game.Galaxy.Get<GalaxyAI>();
        }

        /// <summary>
        /// Queues only when the view's next node is an ActionNode whose action is valid for that
        /// node's modified context; anything else is ignored.
        /// </summary>
        public void ExecuteIfAction(ActionTreeNodeView nodeView) {
            ActionNode actionNode = nodeView.NextNode.Node as ActionNode;
            if (actionNode != null) {
                ICharacterAction characterAction = actionNode.GetActionIfValid(nodeView.NextNode.ModifiedContext);
                if (characterAction != null) {
                    Game.Debug.QueueSpecificAction(characterAction);
                }
            }
        }

        /// <summary>
        /// Queues the stub's action; a null stub, or a stub without an action, does nothing.
        /// </summary>
        public void ExecuteIfAction(CharacterView.ActionStub actionStub) {
            if (actionStub != null && actionStub.Action != null) {
                Game.Debug.QueueSpecificAction(actionStub.Action);
            }
        }

        /// <summary>
        /// Same guard as above, but the action runs at once through DoSpecificAction instead of
        /// being queued.
        /// </summary>
        public void ExecuteOnCurrentThreadIfAction(CharacterView.ActionStub actionStub) {
            if (actionStub != null && actionStub.Action != null) {
                Game.Debug.DoSpecificAction(actionStub.Action);
            }
        }

        /// <summary>
        /// Uses GetAI rather than GetAIIfActingThisTurn, so the tree contributes whether or not the
        /// actor acts this turn. Negotiation requests are appended even when the actor has no
        /// CharacterAI.
        /// </summary>
        internal void AppendAllPossibleActions(Character actor, IList<ICharacterAction> actionList) {
            CharacterAI characterAI = actor.Get<CharacterAI>();
            if (characterAI != null) {
                IActionTreeNode actorAI = characterAI.GetAI();
                if (actorAI != null) {

                    Dictionary<string, object> context = new Dictionary<string, object>();
                    context["Actor"] = actor;
                    actorAI.AppendAll(context, actionList);
                }
            }

            NegotiationDom.AppendAllPossibleRequests(actor, actionList);
        }

        /// <summary>
        /// Does nothing until the AIActing tutorial lock is open. Each pass fetches the tree for
        /// this turn, negotiates while negotiation still wants passes, and after that picks, pays
        /// for and resolves one action per pass.
        /// </summary>
        internal void Act(Character actor) {
            if (!Game.TutorialStateManager.IsUnlocked(TutorialLock.AIActing)) {
                return;
            }

            bool doNegotiation = Game.TutorialStateManager.IsUnlocked(TutorialLock.Negotiation);
            if (NegotiationDom == null) {
                NegotiationDom = Game.Domains.Get<NegotiationDom>();
            }

            CharacterAI characterAI = actor.Get<CharacterAI>();
            if (characterAI != null) {
                int actionPointsAtStart = actor.ActionPoints;
                // True means the negotiation phase is over, or skipped because the Negotiation
                // lock is closed, so passes choose ordinary actions.
                bool shouldActIgnoringNegotiation = !doNegotiation;
                IActionTreeNode curActorAI = null;
                ICharacterAction bestAction = null;
                // Repeats while the actor stays enabled and either negotiation still wants passes,
                // or the last pass produced an action and ActionPoints remain. If each action
                // leaves one fewer point, an actor starting at 3 takes at most three actions; a
                // pass with no action ends the loop early.
                do {
                    IActionTreeNode actorAI = characterAI.GetAIIfActingThisTurn();
                    if (actorAI == null) {
                        break; // not our turn to act
                    }

                    // curActorAI starts null, so this runs on the first pass; if a later pass gets
                    // a different tree, that tree is reset and tracking restarts for it.
                    if (actorAI != curActorAI) {
                        if (Log.IsDebugEnabled) { Log.Debug(actor.ToString() + " acting (using " + actorAI.GetType().Name + ")"); }

                        actorAI.Reset();
                        if (doNegotiation) {
                            NegotiationDom.AI.ResetActing(actor);
                        }
                        curActorAI = actorAI;

                        Telemetry.TrackAIExecution(curActorAI);
                        ActionTreeLogger.TrackExecutionStart(actor, curActorAI);
                    }

                    if (doNegotiation || shouldActIgnoringNegotiation) {
                        if (!shouldActIgnoringNegotiation) {
                            // Once ContinueActing returns true, or negotiation is disabled
                            // galaxy-wide, the flag stays true and this same pass goes on to pick
                            // an action.
                            shouldActIgnoringNegotiation = !GalaxyAI.IsNegotiationEnabled || NegotiationDom.AI.ContinueActing();
                            // Negotiating can disable the actor; breaking here skips the action
                            // phase entirely.
                            if (!actor.IsEnabled) {
                                break; // enough negotiating, we're done entirely
                            }
                        }

                        if (shouldActIgnoringNegotiation) {
                            if (GalaxyAI.IsActingEnabled) {
                                bestAction = ChooseAction(actor, curActorAI);
                            }

                            if (bestAction != null) {
                                Telemetry.TrackActionTaken(bestAction, curActorAI);

                                // The action enters the history and its cost is paid before its
                                // effects are resolved.
                                actor.Get<CharacterActionHistory>().TrackActionTaken(bestAction);

                                bestAction.Cost.Pay(actor);
                                Game.Events.ResolveAction(bestAction);
                            } else if (GalaxyAI.IsAssignmentsEnabled && actor.IsCurrent() && actor.IsRuler()) {
                                // if we can't do anything else, and we're the ruler, try an assignment
                                AssignmentDom.AI.Assign(actor.House);
                            }
                        }
                    } else {
                        shouldActIgnoringNegotiation = true; // if negotiation isn't running, we don't have to check it
                    }
                } while (actor.IsEnabled && (!shouldActIgnoringNegotiation || (bestAction != null && actor.ActionPoints > 0)));

                // curActorAI is non-null only if some pass got a tree; the start and end
                // ActionPoints let telemetry record what the turn spent.
                if (curActorAI != null) {
                    Telemetry.TrackAIExecutionEnd(curActorAI, actionPointsAtStart, actor.ActionPoints);
                }
            }
        }

        /// <summary>
        /// Runs Select from a fresh context holding only the actor. A Failure result is recorded
        /// for the next exhaustive IntegrityCheck, yet whatever action Select wrote, possibly null,
        /// is still returned.
        /// </summary>
        internal ICharacterAction ChooseAction(Character actor, IActionTreeNode actorAI) {
            Error.Assert(actor != null, "'actor' cannot be null");

            Dictionary<string, object> context = new Dictionary<string, object>();
            context["Actor"] = actor;

            ICharacterAction bestAction;
            if (actorAI.Select(context, out bestAction) == ExecutionState.Failure) {
                FailedAIList.Add(new FailedAIRecord(actor, actorAI));
            }
            return bestAction;
        }

        /// <summary>
        /// Writes a ranked list of the actions the tree might take, with their shares as
        /// percentages, resetting the tree first. The actor must have a CharacterAI.
        /// </summary>
        internal void GetAnalysis(Character actor, LazyText text) {
            IActionTreeNode actorAI = actor.Get<CharacterAI>().GetAI();
            actorAI.Reset();
            Dictionary<string, object> context = new Dictionary<string, object>();
            context["Actor"] = actor;

            // Pooled buffers with room for 10000 entries, returned to the pool when the using
            // blocks end.
            using (var analysis = PooledList<ICharacterAction>.Get(10000))
            using (var values = PooledList<float>.Get(10000)) {
                ExpectedState executionState = actorAI.Analyze(context, 1f, analysis, values);

                // Drops entries under 0.0005, which would print as 0.0% once scaled by 100 to one
                // decimal (0.0004 gives 0.04). Walking backwards keeps the remaining indices valid
                // while removing.
                for (int i = analysis.Count - 1; i >= 0; i--) {
                    if (values[i] < 0.0005f) {
                        analysis.RemoveAt(i);
                        values.RemoveAt(i);
                    }
                }

                // Both lists are reordered together and both reversed, so each action keeps its
                // value at the same index.
                Sorting.QuickSort(values, analysis);
                MemoryHelper.ReverseList(values);
                MemoryHelper.ReverseList(analysis);

                for (int i = 0; i < analysis.Count; i++) {
                    using (var valueGroup = PooledList<float>.Get(analysis.Count - i)) {
                        valueGroup.Add(values[i]);
                        // Later entries equal to the current action are folded into it: their
                        // values go into valueGroup and the entries are removed. The j-- keeps the
                        // element shifted into slot j from being skipped.
                        for (int j = i + 1; j < analysis.Count; j++) {
                            if (analysis[j].Equals(analysis[i])) {
                                valueGroup.Add(values[j]);
                                analysis.RemoveAt(j);
                                values.RemoveAt(j);
                                j--;
                            }
                        }

                        // Example: a value of 0.1234 prints as 12.3%, and a repeat of the same
                        // action with value 0.05 adds " +5.0%" before the closing parenthesis.
                        text.Append(Environment.NewLine, analysis[i].GetTitle(null, true), " (" + (values[i] * 100).ToString("n1") + "%");

                        for (int j = 1; j < valueGroup.Count; j++) {
                            text.Append(" +", (valueGroup[j] * 100).ToString("n1"), "%");
                        }
                        text.Append(")");
                    }
                }

                // The ranking is written even when Analyze reports failure; this note just follows
                // it.
                if (executionState == ExpectedState.Failure) {
                    text.Append(Environment.NewLine + "(Analysis ended in failure)");
                }

            }
        }

        /// <summary>
        /// A single choice is returned without evaluating anything. Otherwise any weights must
        /// match the choices one-to-one, and extendContext entries are allowed only alongside
        /// weights.
        /// </summary>
        internal DecisionChoice MakeDecision(Decision decision) {
            Error.Assert(decision != null, "'decision' cannot be null");

            List<DecisionChoice> choices = decision.GetChoices().ToList();

            if (choices.Count == 1) {
                return choices[0];
            }

            Error.Assert(choices.Count > 0, "Decision has no choices");
            List<CalculationTree.ICalculationNode> weights = decision.GetWeights == null ? null : decision.GetWeights.ToList();
            List<RefList> contexts = decision.ExtendContexts == null ? null : decision.ExtendContexts.ToList();
            Error.Assert(weights == null || weights.Count == choices.Count, "A decision must have the same number of weights (if any) as choices");
            Error.Assert(contexts == null || (weights != null && contexts.Count == weights.Count && contexts.Count == choices.Count), "A decision must have an equal number of extendContext methods (if any) as choices, and as many getWeight methods (if any)");

            Dictionary<string, object> weightContext = new Dictionary<string, object>();
            weightContext["Actor"] = decision.Actor;
            if (decision.WeightContext != null) {
                foreach (KeyValuePair<string, object> kvp in decision.WeightContext) {
                    weightContext[kvp.Key] = kvp.Value;
                }
            }

            // Disabled or unaffordable choices get weight 0, and with no weights every other
            // choice gets 1. So three choices whose second is unaffordable give [1, 0, 1], an even
            // pick between the first and third.
            float[] distribution = new float[choices.Count];
            for (int i = 0; i < choices.Count; i++) {
                if (choices[i].IsDisabled || !choices[i].Cost.CanPay(decision.Actor)) {
                    distribution[i] = 0;
                    continue;
                }

                if (weights == null) {
                    distribution[i] = 1f;
                    continue;
                }

                // The same dictionary serves every choice: this key is overwritten each time, and
                // injected entries stay for later choices unless overwritten.
                weightContext[ChoiceOutcomesKey] = choices[i].MoralActOutcomes;
                if (contexts != null && contexts[i] != null) {
                    contexts[i].InjectInto(weightContext);
                }
                distribution[i] = weights[i].GetValue(weightContext);
            }
            // WeightedOutcome's result is used as an index into choices, which lines up with
            // distribution.
            return choices[Game.Probability.WeightedOutcome(distribution)];
        }

        /// <summary>
        /// Returns the same instance when there are at most four choices. Otherwise it builds a new
        /// Decision holding every DoNotFilter choice plus the highest-weighted others, up to four
        /// in total.
        /// </summary>
        internal Decision GetCopyFilteredToBestChoices(Decision decision) {
            List<DecisionChoice> choices = decision.GetChoices().ToList();

            if (choices.Count <= MaxChoicesInFilteredDecision) {
                return decision;
            }

            List<CalculationTree.ICalculationNode> weights;
            // Without weights every choice gets a constant 1, so filtering only ranks affordable
            // choices above unaffordable ones.
            if (decision.GetWeights == null) {
                weights = new List<CalculationTree.ICalculationNode>();
                for (int i = 0; i < choices.Count; i++) {
                    weights.Add(new ConstantValue(1f));
                }
            } else {
                weights = decision.GetWeights.ToList();
            }

            Dictionary<string, object> weightContext = new Dictionary<string, object>();
            weightContext["Actor"] = decision.Actor;
            if (decision.WeightContext != null) {
                foreach (KeyValuePair<string, object> kvp in decision.WeightContext) {
                    weightContext[kvp.Key] = kvp.Value;
                }
            }

            List<Triple<float, DecisionChoice, CalculationTree.ICalculationNode>> alwaysInChoices = new List<Triple<float, DecisionChoice, CalculationTree.ICalculationNode>>();
            List<Triple<float, DecisionChoice, CalculationTree.ICalculationNode>> filteredChoices = new List<Triple<float, DecisionChoice, CalculationTree.ICalculationNode>>();
            for (int i = 0; i < choices.Count; i++) {
                if (choices[i].DoNotFilter) {
                    alwaysInChoices.Add(new Triple<float, DecisionChoice, CalculationTree.ICalculationNode>(0, choices[i], weights[i]));
                    continue;
                }

                // Unaffordable choices get 0, so they sort after any choice with a positive
                // weight.
                if (!choices[i].Cost.CanPay(decision.Actor)) {
                    filteredChoices.Add(new Triple<float, DecisionChoice, CalculationTree.ICalculationNode>(0, choices[i], weights[i]));
                    continue;
                }

                if (weights == null) {
                    filteredChoices.Add(new Triple<float, DecisionChoice, CalculationTree.ICalculationNode>(1, choices[i], weights[i]));
                    continue;
                }

                weightContext[ChoiceOutcomesKey] = choices[i].MoralActOutcomes;
                // Unlike MakeDecision, this reads each choice's own ExtendContext rather than the
                // decision's ExtendContexts list.
                if (choices[i].ExtendContext != null) {
                    choices[i].ExtendContext.InjectInto(weightContext);
                }

                filteredChoices.Add(new Triple<float, DecisionChoice, CalculationTree.ICalculationNode>(weights[i].GetValue(weightContext), choices[i], weights[i]));
            }

            // Sorts by descending weight; List.Sort is not stable, so equal weights may come out
            // in any order.
            filteredChoices.Sort((Triple<float, DecisionChoice, CalculationTree.ICalculationNode> t1, Triple<float, DecisionChoice, CalculationTree.ICalculationNode> t2) => {
                if (t1.Item1 > t2.Item1) {
                    return -1;
                }
                if (t1.Item1 < t2.Item1) {
                    return 1;
                }
                return 0;
            });

            // The copy is built from the original WeightContext, not from the dictionary that was
            // extended while scoring.
            RefList weightContextRefList = new RefList(decision.WeightContext);            

            weights = alwaysInChoices.Select(t => t.Item3).ToList();
            // Example: 6 choices with 1 DoNotFilter leave room for 3 of the others, 4 in total;
            // with 5 DoNotFilter choices the count is 0 and all 5 are kept.
            int firstChoicesCount = Math.Max(0, MaxChoicesInFilteredDecision - alwaysInChoices.Count);
            weights.AddRange(filteredChoices.Take(firstChoicesCount).Select(t => t.Item3));
            // Weights and choices are added in the same order, always-in first, so index i of each
            // refers to the same choice, as the assert below checks.
            Decision filteredDecision = new Decision(decision.Actor, weights, weightContextRefList);
            filteredDecision.AddChoices(alwaysInChoices.Select(t => new DecisionChoice(t.Item2, false)));
            filteredDecision.AddChoices(filteredChoices.Take(firstChoicesCount).Select(t => new DecisionChoice(t.Item2, false)));

            Error.Assert(filteredDecision.GetWeights.Count() == filteredDecision.GetChoices().Count());
            return filteredDecision;
        }

        /// <summary>
        /// Resets the tree and wraps it in a view whose context holds only the actor.
        /// </summary>
        internal ActionTreeNodeView GetAIVisualization(Character actor) {
            Dictionary<string, object> context = new Dictionary<string, object>();
            context["Actor"] = actor;
            IActionTreeNode actorAI = actor.Get<CharacterAI>().GetAI();
            actorAI.Reset();
            return new ActionTreeNodeView(new NextActionTreeNode(actorAI, context, null));
        }

        /// <summary>
        /// Pairs a character with the tree whose selection failed, for IntegrityCheck's report.
        /// </summary>
        private class FailedAIRecord {
            public Character Character;
            public IActionTreeNode AI;

            public FailedAIRecord(Character character, IActionTreeNode ai) {
                Character = character;
                AI = ai;
            }
        }
    }
}
