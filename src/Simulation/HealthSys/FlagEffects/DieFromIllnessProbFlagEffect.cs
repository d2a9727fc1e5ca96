namespace Telmetra.StarDynasties.Engine.Simulation.HealthSys.FlagEffects
{
    using Telmetra.StarDynasties.Engine.Memory;
    using Telmetra.StarDynasties.Engine.Simulation.Flags;

    /// <summary>
    /// Flag effect on a character carrying an amount that modifies the chance of dying from
    /// illness.
    /// </summary>
    internal class DieFromIllnessProbFlagEffect : SimpleFlagEffect<Character, DieFromIllnessProbFlagEffect.EffectConfig>
    {
        public static DieFromIllnessProbFlagEffect Get(Game game, string configName, Character character)
        {
            // Instances come from the pool, so every field must be set by
            // InitializeSimpleFlagEffect rather than kept from earlier use.
            DieFromIllnessProbFlagEffect effect = DisposablePooledObject.Get(() => new DieFromIllnessProbFlagEffect());
            effect.InitializeSimpleFlagEffect(game, configName, character);
            return effect;
        }

        public static DieFromIllnessProbFlagEffect Get(Game game, EffectConfig config, Character character)
        {
            DieFromIllnessProbFlagEffect effect = DisposablePooledObject.Get(() => new DieFromIllnessProbFlagEffect());
            effect.InitializeSimpleFlagEffect(game, config, character);
            return effect;
        }

        /// <summary>
        /// Protected so instances are only made through the pooled Get methods.
        /// </summary>
        protected DieFromIllnessProbFlagEffect() { }

        public class EffectConfig : SimpleFlagEffectConfigWithAmount
        {
            /// <summary>
            /// The flag text is the fixed health string; only the reason script and amount vary per
            /// config.
            /// </summary>
            public EffectConfig(string configName, string reasonScript, float amount)
                : base(configName, Parameters.GetString("Health.DieFromIllnessProbFlagEffect.ReasonScript"), reasonScript, amount)
            {
            }
        }
    }
}
