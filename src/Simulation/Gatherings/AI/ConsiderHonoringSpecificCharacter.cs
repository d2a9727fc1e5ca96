/*
 * Adds a probability layer above HonorSpecificCharacter, failing when not taken, and uses that
 * child's cached sum as its utility so both levels read one scored value.
 */
using Telmetra.StarDynasties.Engine.AI.ActionTree;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.Simulation.Kinship.AI;
using Telmetra.StarDynasties.Engine.Simulation.OpinionSys;
using Telmetra.StarDynasties.Engine.Simulation.Politics.AI;
using Telmetra.StarDynasties.Engine.Simulation.Politics.AI.Calculations;
using Telmetra.StarDynasties.Engine.Simulation.Relationships.AI;
using Telmetra.StarDynasties.Engine.Simulation.Traits.AI;
using Telmetra.StarDynasties.Engine.Simulation.Traits.Core;
using Telmetra.StarDynasties.Engine.Simulation.Core;

namespace Telmetra.StarDynasties.Engine.Simulation.Gatherings.AI {
    internal class ConsiderHonoringSpecificCharacter : ProbabilityNode {

        /// <summary>
        /// The cast depends on base having placed the given HonorSpecificCharacter at ChildList[0].
        /// </summary>
        public ConsiderHonoringSpecificCharacter(Game game) : base(game, new HonorSpecificCharacter(game), ExecutionState.Failure) {
            Utility = (ChildList[0] as HonorSpecificCharacter).CachedSum;
        }
    }
}
