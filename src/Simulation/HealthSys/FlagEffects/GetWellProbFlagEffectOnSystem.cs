namespace Telmetra.StarDynasties.Engine.Simulation.HealthSys.FlagEffects
{
    using Telmetra.StarDynasties.Engine.Memory;
    using Telmetra.StarDynasties.Engine.Simulation.Flags;

    /// <summary>
    /// Flag effect on a star system whose amount modifies the chance of recovering from illness.
    /// </summary>
    internal class GetWellProbFlagEffectOnSystem : SimpleFlagEffect<StarSystem, GetWellProbFlagEffectOnSystem.EffectConfig>
    {
        public static GetWellProbFlagEffectOnSystem Get(Game game, string configName, StarSystem starSystem)
        {
            // Pooled instance; state comes only from initialization, never from an earlier use.
            GetWellProbFlagEffectOnSystem effect = DisposablePooledObject.Get(() => new GetWellProbFlagEffectOnSystem());
            effect.InitializeSimpleFlagEffect(game, configName, starSystem);
            return effect;
        }

        public static GetWellProbFlagEffectOnSystem Get(Game game, EffectConfig config, StarSystem starSystem)
        {
            GetWellProbFlagEffectOnSystem effect = DisposablePooledObject.Get(() => new GetWellProbFlagEffectOnSystem());
            effect.InitializeSimpleFlagEffect(game, config, starSystem);
            return effect;
        }

        private GetWellProbFlagEffectOnSystem() { }

        /// <summary>
        /// Reads the amount as a percentage, e.g. 25 means a 25 percent modifier.
        /// </summary>
        public float PercentageModifier { get { return Config.Amount; } }

        public class EffectConfig : SimpleFlagEffectConfigWithAmount
        {
            public EffectConfig(string configName, string reasonScript, float amount) 
                : base(configName,
                    Parameters.GetString("Health.GetWellProbFlagEffectOnSystem.FlagScript"), 
                    Parameters.GetString("Health.GetWellProbFlagEffectOnSystem.FlagScript.Short"), 
                    reasonScript, amount)
            {
            }
        }
    }
}
