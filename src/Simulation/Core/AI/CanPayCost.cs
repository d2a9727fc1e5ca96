/*
 * Calculation-tree node that scores 1 when the character stored under "Actor" in the context can
 * pay the given cost, and 0 otherwise.
 */
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.Text;
using System.Collections.Generic;

namespace Telmetra.StarDynasties.Engine.Simulation.Core.AI
{
    class CanPayCost : CalculationNode
    {
        private readonly Cost Cost;

        public CanPayCost(Cost cost) : base()
        {
            Cost = cost;
        }

        public override LazyText GetName(Dictionary<string, object> context)
        {
            return LazyText.Get("Can ", context.GetCharacter("Actor"), " pay ", Cost, "? [0,1]");
        }

        public override float GetValue(Dictionary<string, object> context)
        {
            // A strict yes/no gate: only 0 or 1 is returned, the range the node's name advertises.
            if (!Cost.CanPay(context.GetCharacter("Actor")))
                return 0.0f;
            return 1f;
        }
    }
}
