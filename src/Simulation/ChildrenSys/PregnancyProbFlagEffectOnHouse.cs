/*
 * Holds a house-wide pregnancy probability amount as a pooled flag effect, with a creator node
 * that builds its configs from the node's TextKey. The fertile-house starting flag uses the
 * config-object Get overload with its static config, while the node's Get uses the name overload.
 * GetAmount returns the amount from whichever config the effect was initialized with.
 */
using Telmetra.StarDynasties.Engine;
using Telmetra.StarDynasties.Engine.Configuration;
using Telmetra.StarDynasties.Engine.Creator;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Simulation.Flags;
using Telmetra.StarDynasties.Engine.Simulation.Flags.Creator;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.UI;
using System;

namespace Telmetra.StarDynasties.Engine.Simulation.ChildrenSys {
    internal class PregnancyProbFlagEffectOnHouse : SimpleFlagEffect<House, PregnancyProbFlagEffectOnHouse.EffectConfig> {
        /// <summary>
        /// Both overloads draw from the same pool for this type and differ only in how the config
        /// is supplied.
        /// </summary>
        public static PregnancyProbFlagEffectOnHouse Get(Game game, String configName, House house) {
            var effect = DisposablePooledObject.Get<PregnancyProbFlagEffectOnHouse>(delegate { return new PregnancyProbFlagEffectOnHouse(); });
            effect.InitializeSimpleFlagEffect(game, configName, house);
            return effect;
        }
        public static PregnancyProbFlagEffectOnHouse Get(Game game, EffectConfig config, House house) {
            var effect = DisposablePooledObject.Get<PregnancyProbFlagEffectOnHouse>(delegate { return new PregnancyProbFlagEffectOnHouse(); });
            effect.InitializeSimpleFlagEffect(game, config, house);
            return effect;
        }

        /// <summary>
        /// The protected constructor keeps creation on the pooled Get path while allowing derived
        /// types.
        /// </summary>
        protected PregnancyProbFlagEffectOnHouse() { }

        /// <summary>
        /// Virtual, so a derived effect can compute an amount other than the configured one.
        /// </summary>
        public virtual float GetAmount() { return this.Config.Amount; }

        public class EffectConfig : SimpleFlagEffectConfigWithAmount {
            /// <summary>
            /// Template worded for members of the house; the amount reaches the base unchanged.
            /// </summary>
            public EffectConfig(String configName, String reasonScript, float amount)
                : base(configName, "<av>{Amount}%</av> Fertility of Members", reasonScript, amount) {
            }
        }
    }
    [UseReadableName("Pregnancy Probability (Members)")]
    internal class PregnancyProbFlagEffectOnHouseNode : SimpleFlagEffectWithAmountNode<House, PregnancyProbFlagEffectOnHouse, PregnancyProbFlagEffectOnHouse.EffectConfig> {
        /// <summary>
        /// Uses the percentage modifier type with the same 0, -10000, 10000 arguments as the
        /// character and system pregnancy nodes.
        /// </summary>
        public PregnancyProbFlagEffectOnHouseNode()
            : base(0, -10000, 10000, ModifierType.PercentageModifier) { }

        protected override PregnancyProbFlagEffectOnHouse.EffectConfig GetConfig(String reasonDescriptionScript, float amount) { return new PregnancyProbFlagEffectOnHouse.EffectConfig(TextKey, reasonDescriptionScript, amount); }

        /// <summary>
        /// Passes the node's Game and TextKey, so the effect is tied to the config named by that
        /// key.
        /// </summary>
        public override IFlagEffect Get(House house) { return PregnancyProbFlagEffectOnHouse.Get(this.Game, TextKey, house); }
    }
}
