/*
 * Builds a selector with a constant 0.5 utility: first a probabilistic attempt to honor someone,
 * then a SuccessNode.
 */
using Telmetra.StarDynasties.Engine.AI.ActionTree;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;

namespace Telmetra.StarDynasties.Engine.Simulation.Gatherings.AI {
    class ConsiderHostingGathering : SelectorNode {
        public ConsiderHostingGathering(Game game) : base(game, new ConstantValue(.5f)) {
            AddChildNode(new ProbabilityNode(Game, new ConsiderHonoringEachCharacter(Game)));
            AddChildNode(new SuccessNode(Game));
        }
    }
}
