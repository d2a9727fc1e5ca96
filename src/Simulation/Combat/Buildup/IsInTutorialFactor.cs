/*
 * Supplies a pooled decision factor with a fixed value of 10 under the tutorial text key, using no
 * character or system input.
 */
using Telmetra.StarDynasties.Engine.Memory;

namespace Telmetra.StarDynasties.Engine.Simulation.Combat.Buildup
{
    class IsInTutorialFactor : DecisionLogicFactor
    {
        public static IsInTutorialFactor Get(Game game)
        {
            var factor = DisposablePooledObject.Get(() => new IsInTutorialFactor(), 128);
            factor.InitializeDecisionLogicFactor(game, 10, "DecisionLogicFactor.IsInTutorial");
            return factor;
        }
    }
}
