/*
 * Holds a float amount for attacker surprise on a House, as a flag effect whose instances come
 * from a pool. Each Get overload takes an instance from DisposablePooledObject, passing a lambda
 * that can build a new one. It then initializes the instance either from a config name or from an
 * explicit EffectConfig. Both paths end in InitializeSimpleFlagEffect. Populate adds the amount to
 * the text dictionary under "Amount", so text scripts can show it.
 */
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Simulation.Flags;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.UI;

namespace Telmetra.StarDynasties.Engine.Simulation.Combat.Buildup.Surprise
{
    class AttackerSurpriseModifierGlobalFlagEffect : SimpleFlagEffect<House, AttackerSurpriseModifierGlobalFlagEffect.EffectConfig>
    {

        public static AttackerSurpriseModifierGlobalFlagEffect Get(Game game, string configName, House house)
        {
            // The instance may be a reused pooled object, so it is set up by the initializer call
            // that follows and not by the constructor.
            var flagEffect = DisposablePooledObject.Get(() => new AttackerSurpriseModifierGlobalFlagEffect());
            flagEffect.InitializeAttackerSurpriseModifierGlobalFlagEffect(game, configName, house);
            return flagEffect;
        }

        public static AttackerSurpriseModifierGlobalFlagEffect Get(Game game, EffectConfig config, House house)
        {
            var flagEffect = DisposablePooledObject.Get(() => new AttackerSurpriseModifierGlobalFlagEffect());
            flagEffect.InitializeAttackerSurpriseModifierFlagEffect(game, config, house);
            return flagEffect;
        }

        /// <summary>
        /// Protected, so outside code gets instances only through the Get factories.
        /// </summary>
        protected AttackerSurpriseModifierGlobalFlagEffect()
        {
        }

        protected void InitializeAttackerSurpriseModifierGlobalFlagEffect(Game game, string configName, House house)
        {
            InitializeSimpleFlagEffect(game, configName, house);
        }

        protected void InitializeAttackerSurpriseModifierFlagEffect(Game game, EffectConfig config, House house)
        {
            InitializeSimpleFlagEffect(game, config, house);
        }

        public override void Populate(System.Collections.Generic.Dictionary<string, object> textDictionary)
        {
            base.Populate(textDictionary);

            // This runs after base.Populate, so it overwrites any "Amount" entry the base may have
            // written.
            textDictionary["Amount"] = GetAmount();
        }

        /// <summary>
        /// Virtual so that subclasses can compute the amount differently. The default returns the
        /// configured value unchanged.
        /// </summary>
        public virtual float GetAmount()
        {
            return Config.Amount;
        }

        public class EffectConfig : SimpleFlagEffectConfigWithAmount
        {
            /// <summary>
            /// Passes the base a fixed reason script looked up from Parameters, then the caller's
            /// reason script and the amount.
            /// </summary>
            public EffectConfig(string configName, string reasonScript, float amount) : base(
                    configName,
                    Parameters.GetString("Combat.AttackerSurpriseModifierGlobalFlagEffect.ReasonScript", true),
                    reasonScript,
                    amount)
            {
            }
        }
    }
}
