/*
 * A pooled flag effect on a StarSystem that carries a surprise amount for joining. Both Get
 * overloads take an instance from DisposablePooledObject and initialize it, either by config name
 * or with an explicit EffectConfig. EffectConfig supplies the base with two Parameters strings, a
 * full script and a short script, followed by the caller's reason script and amount.
 */
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Simulation.Flags;

namespace Telmetra.StarDynasties.Engine.Simulation.Combat.Buildup.Surprise
{
    class JoinSurpriseModifierFlagEffect : SimpleFlagEffect<StarSystem, JoinSurpriseModifierFlagEffect.EffectConfig>
    {
        public static JoinSurpriseModifierFlagEffect Get(Game game, string configName, StarSystem starSystem)
        {
            // The instance may be reused from the pool, so InitializeSimpleFlagEffect must run
            // before it is handed out.
            var flagEffect = DisposablePooledObject.Get(() => new JoinSurpriseModifierFlagEffect());
            flagEffect.InitializeSimpleFlagEffect(game, configName, starSystem);
            return flagEffect;
        }

        public static JoinSurpriseModifierFlagEffect Get(Game game, EffectConfig config, StarSystem starSystem)
        {
            var flagEffect = DisposablePooledObject.Get(() => new JoinSurpriseModifierFlagEffect());
            flagEffect.InitializeSimpleFlagEffect(game, config, starSystem);
            return flagEffect;
        }

        protected JoinSurpriseModifierFlagEffect()
        {
        }

        public class EffectConfig : SimpleFlagEffectConfigWithAmount
        {
            /// <summary>
            /// The ".Short" key gives the compact form of the same flag script.
            /// </summary>
            public EffectConfig(string configName, string reasonScript, float amount) : base(
                    configName,
                    Parameters.GetString("Combat.JoinSurpriseModifierFlagEffect.FlagScript", true, null),
                    Parameters.GetString("Combat.JoinSurpriseModifierFlagEffect.FlagScript.Short", true, null),
                    reasonScript,
                    amount)
            {
            }
        }
    }
}
