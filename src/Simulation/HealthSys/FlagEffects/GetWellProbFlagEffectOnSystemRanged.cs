namespace Telmetra.StarDynasties.Engine.Simulation.HealthSys.FlagEffects
{
    using Telmetra.StarDynasties.Engine.Memory;
    using Telmetra.StarDynasties.Engine.Simulation.Flags;

    /// <summary>
    /// Ranged form of the recovery modifier, carrying a range alongside the amount.
    /// </summary>
    internal class GetWellProbFlagEffectOnSystemRanged : SimpleRangedFlagEffect<GetWellProbFlagEffectOnSystemRanged.EffectConfig>
    {
        public static GetWellProbFlagEffectOnSystemRanged Get(Game game, string configName, StarSystem starSystem)
        {
            // Pooled instance; initialization must set every field.
            GetWellProbFlagEffectOnSystemRanged effect = DisposablePooledObject.Get(() => new GetWellProbFlagEffectOnSystemRanged());
            effect.InitializeSimpleFlagEffect(game, configName, starSystem);
            return effect;
        }

        public static GetWellProbFlagEffectOnSystemRanged Get(Game game, EffectConfig config, StarSystem starSystem)
        {
            GetWellProbFlagEffectOnSystemRanged effect = DisposablePooledObject.Get(() => new GetWellProbFlagEffectOnSystemRanged());
            effect.InitializeSimpleFlagEffect(game, config, starSystem);
            return effect;
        }

        private GetWellProbFlagEffectOnSystemRanged() { }

        /// <summary>
        /// Amount read as a percentage, e.g. -10 lowers recovery chance by 10 percent.
        /// </summary>
        public float PercentageModifier { get { return Config.Amount; } }

        public class EffectConfig : SimpleRangedFlagEffectConfigWithAmount
        {
            public EffectConfig(string configName, string reasonScript, float amount, int range) 
                : base(configName,
                    Parameters.GetString("Health.GetWellProbFlagEffectOnSystemRanged.FlagScript"), 
                    Parameters.GetString("Health.GetWellProbFlagEffectOnSystemRanged.FlagScript.Short"), 
                    reasonScript, amount, range)
            {
            }
        }
    }
}
