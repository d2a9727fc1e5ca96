/*
 * Sums integer factor values into one yes/no decision and a three-way prediction of another
 * party's response, and writes the factors as text for display and debug logs. Factors arrive
 * through Add, which keeps a running SumFactor and refreshes Result and Prediction. After loading,
 * Initialize rebuilds the sum from the persisted factor list. Zero-valued factors add nothing to
 * the sum and are left out of every text listing.
 */
#define LOG_FILE

using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Simulation.Negotiation;
using Telmetra.StarDynasties.Engine.Text;
using System;
using System.Collections.Generic;

namespace Telmetra.StarDynasties.Engine.Simulation.Combat.Buildup {

    internal class DecisionLogic : DisposablePooledObject, IInitializable, IPersistable, ITextAppendable {
        private static log4net.ILog Log = log4net.LogManager.GetLogger(typeof(DecisionLogic));
        private static readonly bool IsLogging = true;

        private Game Game;
        [PersistableField]
        private float PredictionThreshold;
        /// <summary>
        /// Running total of factor values; it is not persisted, so Initialize recomputes it.
        /// </summary>
        private float SumFactor;

        [PersistableProperty]
        private IEnumerable<IDecisionLogicFactor> FactorList_Persistence {
            get { return FactorList; }
            set {
                FactorList = new List<IDecisionLogicFactor>(value);
            }
        }

        private List<IDecisionLogicFactor> FactorList = new List<IDecisionLogicFactor>();
        public bool Result { get; private set; }
        public ExpectedResponseOutcome Prediction { get; private set; }

        public static DecisionLogic Get(Game game, float predictionThreshold) {
            DecisionLogic logic = Get(() => new DecisionLogic());
            logic.Game = game;
            logic.PredictionThreshold = Math.Abs(predictionThreshold);
            logic.SumFactor = 0;
            return logic;
        }

        private DecisionLogic() { }

        /// <summary>
        /// The logic owns its factors and disposes them when released.
        /// </summary>
        protected override void OnRelease() {
            base.OnRelease();
            FactorList.DisposeContentsAndClear();
        }

        /// <summary>
        /// Adds each factor's value onto the current SumFactor, so the sum is expected to start at
        /// zero here.
        /// </summary>
        public void Initialize(Game game) {
            this.Game = game;
            
            for(int i = 0;i < FactorList.Count;i++) {
                SumFactor += FactorList[i].Value;
            }

            UpdateOutcome();
        }

        /// <summary>
        /// Prints the prediction and then the nonzero factors; Uncertain is shown as May Accept.
        /// </summary>
        public void AppendTo(LazyText text, TextContext context) {
            if(Prediction == ExpectedResponseOutcome.Accept) {
                text.Append("<pv>Will Accept</pv>");
            } else if(Prediction == ExpectedResponseOutcome.Refuse) {
                text.Append("<nv>Will Refuse</nv>");
            } else {
                text.Append("<v>May Accept</v>");
            }



            text.Append(System.Environment.NewLine);
            text.Append(System.Environment.NewLine + "Factors in their decision;");
            for(int i = 0;i < FactorList.Count;i++) {

                if(FactorList[i].Value != 0) {
                    text.Append(System.Environment.NewLine + " - <indent=4em>",
                                FactorList[i], "</indent>");
                }

            }
        }

        /// <summary>
        /// Writes the same factor list as AppendTo, without the prediction header.
        /// </summary>
        public void AppendFactorsTo(LazyText text, TextContext context) {
            for(int i = 0;i < FactorList.Count;i++) {
                if(FactorList[i].Value != 0) {
                    text.Append(System.Environment.NewLine + " - <indent=4em>",
                                FactorList[i], "</indent>");
                }

            }
        }

        /// <summary>
        /// Each addition refreshes Result and Prediction at once, so both always match the factors
        /// added so far.
        /// </summary>
        public void Add(DecisionLogicFactor factor) {
            FactorList.Add(factor);
            SumFactor += factor.Value;

            UpdateOutcome();
        }

        public void DebugLog(string decisionName) {
            if(IsLogging && Log.IsDebugEnabled) {
                using(LazyText text = LazyText.Get("Decision: ", decisionName, Result ? " (TRUE)" : " (FALSE)")) {
                    for(int i = 0;i < FactorList.Count;i++) {
                        if(FactorList[i].Value != 0) {
                            text.Append(System.Environment.NewLine).Append(FactorList[i].Value).Append("   ", FactorList[i]);
                        }
                    }
                    text.Append(System.Environment.NewLine + "= ").Append(SumFactor, 5).Append(Result ? " (TRUE)" : " (FALSE)");
                    Log.Debug(text.ToString());
                }
            }
        }

        /// <summary>
        /// Result is true for any positive sum, while Prediction needs the sum to lie strictly
        /// beyond the threshold. With threshold 5, a sum of 7 gives Accept and true, 3 gives
        /// Uncertain and true, 0 gives Uncertain and false, −6 gives Refuse and false, and exactly
        /// 5 stays Uncertain.
        /// </summary>
        private void UpdateOutcome() {
            Result = SumFactor > 0;
            if(SumFactor > PredictionThreshold) {
                Prediction = ExpectedResponseOutcome.Accept;
            } else if(SumFactor < -PredictionThreshold) {
                Prediction = ExpectedResponseOutcome.Refuse;
            } else {
                Prediction = ExpectedResponseOutcome.Uncertain;
            }
        }
    }
}
