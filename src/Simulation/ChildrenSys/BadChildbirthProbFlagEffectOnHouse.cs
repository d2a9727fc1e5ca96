/*
 * Applies a bad-childbirth probability amount to a house as a pooled flag effect, with a creator
 * node that produces configs and effects keyed by its TextKey. Unlike the character variant, it
 * has only a name-based Get, a private constructor and no GetAmount accessor, so pooled Get is the
 * only way in.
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
    internal class BadChildbirthProbFlagEffectOnHouse : SimpleFlagEffect<House, BadChildbirthProbFlagEffectOnHouse.EffectConfig> {
        public static BadChildbirthProbFlagEffectOnHouse Get(Game game, String configName, House house) {
            var effect = DisposablePooledObject.Get<BadChildbirthProbFlagEffectOnHouse>(delegate { return new BadChildbirthProbFlagEffectOnHouse(); });
            effect.InitializeSimpleFlagEffect(game, configName, house);
            return effect;
        }
        /// <summary>
        /// Private, so the pooled Get is the only way to obtain an instance.
        /// </summary>
        private BadChildbirthProbFlagEffectOnHouse() { }

        public class EffectConfig : SimpleFlagEffectConfigWithAmount {
            /// <summary>
            /// Template worded for house members; the amount argument is forwarded unchanged.
            /// </summary>
            public EffectConfig(String configName, String reasonScript, float amount)
                : base(configName, "<av>{Amount}%</av> Probability House Member Has Bad Childbirth", reasonScript, amount) {
            }
        }
    }
    [UseReadableName("Bad Childbirth Probability (Members)")]
    internal class BadChildbirthProbFlagEffectOnHouseNode : SimpleFlagEffectWithAmountNode<House, BadChildbirthProbFlagEffectOnHouse, BadChildbirthProbFlagEffectOnHouse.EffectConfig> {
        /// <summary>
        /// Same 0, -10000, 10000 arguments and simple modifier type as the character node.
        /// </summary>
        public BadChildbirthProbFlagEffectOnHouseNode()
            : base(0, -10000, 10000, ModifierType.SimpleModifier) { }

        protected override BadChildbirthProbFlagEffectOnHouse.EffectConfig GetConfig(String reasonDescriptionScript, float amount) { return new BadChildbirthProbFlagEffectOnHouse.EffectConfig(TextKey, reasonDescriptionScript, amount); }

        /// <summary>
        /// Finds the effect config by TextKey, the same key GetConfig uses when it creates configs.
        /// </summary>
        public override IFlagEffect Get(House house) { return BadChildbirthProbFlagEffectOnHouse.Get(this.Game, TextKey, house); }
    }
}
