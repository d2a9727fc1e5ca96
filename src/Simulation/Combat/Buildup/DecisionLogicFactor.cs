/*
 * A pooled factor for DecisionLogic. Its script key and up to five parameters supply the
 * description through ParamedKeyedScript, and Value is the integer weight added to the decision's
 * sum.
 */
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Morality;
using Telmetra.StarDynasties.Engine.Simulation.Morality.AI;
using Telmetra.StarDynasties.Engine.Simulation.Negotiation;
using Telmetra.StarDynasties.Engine.Simulation.Politics;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Text.Parsing;
using Telmetra.StarDynasties.Engine.Utility;
using System;

namespace Telmetra.StarDynasties.Engine.Simulation.Combat.Buildup {
    internal class DecisionLogicFactor : ParamedKeyedScript, IDecisionLogicFactor {

        /// <summary>
        /// The int overload stores the value unchanged.
        /// </summary>
        public static DecisionLogicFactor Get(Game game, int value, string scriptKey, object val0 = null, object val1 = null, object val2 = null, object val3 = null, object val4 = null) {
            DecisionLogicFactor factor = Get(() => new DecisionLogicFactor());
            factor.InitializeDecisionLogicFactor(game, value, scriptKey, val0, val1, val2, val3, val4);
            return factor;
        }

        [PersistableProperty]
        public int Value { get; protected set; }

        protected DecisionLogicFactor() : base() { }

        public void InitializeDecisionLogicFactor(Game game, int value, string scriptKey, object val0 = null, object val1 = null, object val2 = null, object val3 = null, object val4 = null) {
            InitializeParamedKeyedScript(game, scriptKey, val0, val1, val2, val3, val4);
            Value = value;
        }

        /// <summary>
        /// Math.Round uses to-even rounding by default, so 2.5 becomes 2 and 3.5 becomes 4 before
        /// the int overload stores the value.
        /// </summary>
        public void InitializeDecisionLogicFactor(Game game, float value, string scriptKey, object val0 = null, object val1 = null, object val2 = null, object val3 = null, object val4 = null) {
            InitializeDecisionLogicFactor(game, (int)Math.Round(value), scriptKey, val0, val1, val2, val3, val4);
        }
    }
}
