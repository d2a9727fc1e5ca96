/*
 * Flag effect on a star system that carries an amount of expedition points. GalaxyExpeditions sums
 * these amounts over the player's systems to get the per-turn gain. Instances are built either
 * from a config object or from a config name, and both paths go through the same base
 * initialization.
 */
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Simulation.Flags;

namespace Telmetra.StarDynasties.Engine.Simulation.Expeditions
{
    internal class ExpeditionPointsFlagEffect : SimpleFlagEffect<StarSystem, ExpeditionPointsFlagEffect.EffectConfig>
    {
        public static ExpeditionPointsFlagEffect Get(Game game, EffectConfig config, StarSystem starSystem)
        {
            var effect = Get<ExpeditionPointsFlagEffect>(() => new ExpeditionPointsFlagEffect());
            effect.InitializeSimpleFlagEffect(game, config, starSystem);
            return effect;
        }

        public static ExpeditionPointsFlagEffect Get(Game game, string configName, StarSystem starSystem)
        {
            var effect = Get<ExpeditionPointsFlagEffect>(() => new ExpeditionPointsFlagEffect());
            effect.InitializeSimpleFlagEffect(game, configName, starSystem);
            return effect;
        }

        private ExpeditionPointsFlagEffect()
        {
        }

        /// <summary>
        /// Fixes the effect's descriptive texts to the expedition points scripts, leaving only the
        /// name, the reason and the amount to the caller.
        /// </summary>
        public class EffectConfig : SimpleFlagEffectConfigWithAmount
        {
            public EffectConfig(string configName, string reasonScript, float amount) : base(configName,Parameters.GetString("Expeditions.ExpeditionPoints.FlagScript"), Parameters.GetString("Expeditions.ExpeditionPoints.FlagScript.Short"), reasonScript, amount)
            {
            }
        }
    }
}
