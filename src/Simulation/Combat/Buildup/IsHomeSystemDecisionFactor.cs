/*
 * Builds a pooled decision factor whose value is the bias, plus the scalar when the character's
 * home system is the given star system, and picks a true or false text key to match.
 */
using Telmetra.StarDynasties.Engine.Memory;

namespace Telmetra.StarDynasties.Engine.Simulation.Combat.Buildup
{
    /// <summary>
    /// Selects based on whether the star system is the character's home system.
    /// </summary>
    class IsHomeSystemDecisionFactor : DecisionLogicFactor
    {
        public static IsHomeSystemDecisionFactor Get(Game game, Character character,
            StarSystem starSystem, float scalar = 1, float bias = 0)
        {
            var factor = DisposablePooledObject.Get(() => new IsHomeSystemDecisionFactor(), 128);
            bool isHomeSystem = character.GetHomeSystem() == starSystem;
            // The bias always applies and the scalar is added only at home. For example, scalar 3
            // and bias 1 give 4 at home and 1 anywhere else.
            var value = bias;
            if (isHomeSystem)
            {
                value += scalar;
            }
            factor.InitializeDecisionLogicFactor(game, value, isHomeSystem ? "DecisionLogicFactor.IsHomeSystem.True" : "DecisionLogicFactor.IsHomeSystem.False", starSystem, character);
            return factor;
        }
    }
}
