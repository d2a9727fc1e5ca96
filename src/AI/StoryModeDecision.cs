/*
 * Each time Do runs, and only if the player character's AI is scheduled this tick, samples up to
 * three distinct actions from its tree and offers them as a decision with an added pass choice. It
 * returns whether the turn should end. An ignore probability per action makes recently offered but
 * unchosen actions less likely to appear again. Every offered action that was not chosen adds 1.
 * The value halves on each new tick and on each successful ignore roll, and it is dropped once it
 * falls below 0.1. The telemetry report lists the current values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.AI.ActionTree;
using Telmetra.StarDynasties.Engine.Diagnostics;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.AI
{
    /// <summary>
    /// Class representing an attempt to produce a fun story mode decision, which either asks the player
    /// what they would like to do next, or pass the turn.
    /// </summary>
    internal class StoryModeDecision : ITelemetryReportSource
    {
        #region Constants

        /// <summary>
        /// Each of the three slots gets up to 100 attempts, so one Do can call ChooseAction at most
        /// 300 times.
        /// </summary>
        private const int NumChoices = 3;
        private const int MaxAttemptsToFindChoice = 100;
        private const float MinIgnoreProbValueBeforeZeroing = 0.1f;

        #endregion Constants

        #region Variables

        private readonly Game Game;
        private WorldTime LastExecuteTime;
        /// <summary>
        /// Values start at 1.0 the first time an action is offered and not chosen, and they
        /// accumulate if it is passed over again before decaying.
        /// </summary>
        private Dictionary<ICharacterAction, float> IgnoreActionProbMap;

        #endregion Variables

        public StoryModeDecision( Game game )
        {
            Game = game;

            LastExecuteTime = WorldTime.MinValue;
            IgnoreActionProbMap = new Dictionary<ICharacterAction, float>();

            // Hookup to telemetry
            Game.Telemetry.RegisterTelemetrySource( this );
        }

        #region Public Methods

        public LazyText GetTelemetryReport()
        {
            string report = string.Empty;

            report += Environment.NewLine + "Ignore Action Current Values";
            report += Environment.NewLine + "----------------------------------------------------------------------";

            // ToList takes a snapshot so the report iterates over a copy. Each title is cut or
            // padded to 60 characters and the value is printed with two decimals.
            foreach ( KeyValuePair<ICharacterAction, float> keyValuePair in IgnoreActionProbMap.ToList() )
            {
                string actionTitle = keyValuePair.Key.GetTitle( null, true ).ToString();
                string currentPadding = new string( ' ', Math.Max( 0, 60 - actionTitle.Length ) );

                report += Environment.NewLine + actionTitle.Substring( 0, Math.Min( 60, actionTitle.Length ) ) + currentPadding + ": " + keyValuePair.Value.ToString( "n2" );
            }

            report += Environment.NewLine;

            return LazyText.Get( report );
        }

        /// <summary>
        /// Returns true when no choice could be found, or when the pass choice has set the flag.
        /// The pass lambda changes the return value only if it runs before this method returns. If
        /// the AI is not acting, the method returns false without offering anything.
        /// </summary>
        public bool Do()
        {
            bool doEndTurn = false;

            // Update Ignore Action Probabilities
            IgnoreActionProbsDecay();

            IActionTreeNode node = Game.PlayerCharacter.Get<CharacterAI>().GetAIIfActingThisTurn();

            // AI can be null if the character is offline or otherwise unable to act
            if ( node != null )
            {
                Decision decision = new ChooseYourNextActionDecision( Game.PlayerCharacter );

                Game.Telemetry.Stopwatches.Start( "StoryModeAnalysis" );

                List<ICharacterAction> randomActionsChosen = new List<ICharacterAction>();
                for ( int i = 0; i < NumChoices; i++ )
                {
                    for ( int j = 0; j < MaxAttemptsToFindChoice; j++ )
                    {
                            // A null action means the tree produced nothing. Resetting the node
                            // lets the next attempt start the tree over.
                            ICharacterAction action = Game.AI.ChooseAction( Game.PlayerCharacter, node );

                            Game.Telemetry.IncrementCounter( "Story Mode - AI Activations" );

                            if ( action == null )
                            {
                                // ResetCycles if root is null and try again
                                node.Reset();

                                Game.Telemetry.IncrementCounter( "Story Mode - AI Cycles" );
                            }
                            else if ( randomActionsChosen.Contains( action ) )
                            {
                                // Don't allow duplicates
                                Game.Telemetry.IncrementCounter( "Story Mode - Discarded Choice (Duplicate)" );
                            }
                            else if ( IsActionIgnoredRoll( action ) )
                            {
                                // Ignore some of the previously provided actions to make for less repetitive decisions
                                Game.Telemetry.IncrementCounter( "Story Mode - Discarded Choice (Ignored Roll)" );
                            }
                            else
                            {
                                randomActionsChosen.Add( action );
                                decision.AddChoice( new DecisionChoice( Game, action ) );
                                break;
                            }
                    }
                }

                Game.Telemetry.Stopwatches.Stop( "StoryModeAnalysis" );

                // The pass choice is added only when at least one real action was found. Otherwise
                // the turn simply ends.
                if ( randomActionsChosen.Count > 0 )
                {
                    // Create AI Event
                    var eu = Game.Events.OpenUpdate( "StoryMode.DecisionUpdate", ContextWhileOpen.Normal, StoryAbstraction.TightDependent );
                    eu.AddRelatedCharacter( Game.PlayerCharacter, MinimumImportance.PlayerOnly );

                    // Add pass choice
                    decision.AddChoice( new DecisionChoice( Game, "StoryMode.PassChoice", () =>
                    {
                        doEndTurn = true;
                    } ) );

                    // If its debug mode, we don't want action probabilities getting messed with!
                    Game.Events.CloseAsDecision( eu, decision, false );

                    if ( !Game.Debug.AreDebugActionsQueued )
                        UpdateIgnoreActionProbs( decision );
                }
                else
                {
                    doEndTurn = true;
                }
            }

            if ( doEndTurn )
            {
                // Reaching this point with the flag set implies the node was non-null, since the
                // flag is only set inside that branch.
                node.Reset();
            }

            return doEndTurn;
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Runs at most once per tick, because repeated calls with the same tick skip the loop.
        /// Starting from 1.0, an entry goes 0.5, 0.25, 0.125, then 0.0625, and is removed on the
        /// following tick. The dictionary is copied first because changing it while enumerating it
        /// directly would throw.
        /// </summary>
        private void IgnoreActionProbsDecay()
        {
            WorldTime executeTime = Game.Galaxy.CurrentTime;
            if ( LastExecuteTime.Tick != executeTime.Tick )
            {
                foreach ( var keyvalue in IgnoreActionProbMap.ToList() )
                {
                    if ( keyvalue.Value < MinIgnoreProbValueBeforeZeroing )
                        IgnoreActionProbMap.Remove( keyvalue.Key );
                    else
                        IgnoreActionProbMap[keyvalue.Key] = keyvalue.Value / 2.0f;
                }
            }

            LastExecuteTime = Game.Galaxy.CurrentTime;
        }

        /// <summary>
        /// An action with no entry is never ignored. With a stored value of 0.8 and a roll of 0.3
        /// the action is ignored and its value drops to 0.4, so repeated rolls against it get
        /// steadily weaker.
        /// </summary>
        private bool IsActionIgnoredRoll( ICharacterAction specificAction )
        {
            float ignoreProb = 0;
            if ( IgnoreActionProbMap.TryGetValue( specificAction, out ignoreProb ) && Game.Random.NextFloat() < ignoreProb )
            {
                // Decay the ignore probability for future choices
                IgnoreActionProbMap[specificAction] = ignoreProb / 2.0f;

                return true;
            }

            return false;
        }

        /// <summary>
        /// Relies on decision.Choice holding the selected choice once the decision has closed.
        /// Choices without a SpecificAction and the selected choice are skipped. TryGetValue leaves
        /// 0 for an unknown action, so its first entry becomes 1.0.
        /// </summary>
        private void UpdateIgnoreActionProbs( Decision decision )
        {
            foreach ( var choice in decision.GetChoices() )
            {
                if ( choice.SpecificAction != null && choice != decision.Choice )
                {
                    float currentChoiceProb;
                    IgnoreActionProbMap.TryGetValue( choice.SpecificAction, out currentChoiceProb );

                    // 1) Choice we hate
                    // 2) Or option we chose so we wont be seeing more than 1 of this again soon
                    IgnoreActionProbMap[choice.SpecificAction] = currentChoiceProb + 1.0f;
                }
            }
        }

        #endregion Private Methods
    }

    /// <summary>
    /// Decision subclass that only forwards the actor, an optional weight list and an optional
    /// weight context to the base constructor.
    /// </summary>
    internal class ChooseYourNextActionDecision : Decision
    {
        internal ChooseYourNextActionDecision( Character actor,
                                        List<CalculationTree.ICalculationNode> getWeightList = null,
                                        RefList weightContext = null )
            : base( actor, getWeightList, weightContext )
        {
        }

    }
}
