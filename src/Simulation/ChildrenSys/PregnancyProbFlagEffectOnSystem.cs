/*
 * Attaches a pregnancy probability amount to a star system through a pooled flag effect, with a
 * creator node that builds configs and effects for it. The static Get overloads accept either a
 * config name or a config object; each draws an instance from DisposablePooledObject and
 * initializes it for the given system. The node passes its TextKey both when building a config and
 * when creating an effect, so both refer to the same name.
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
    internal class PregnancyProbFlagEffectOnSystem : SimpleFlagEffect<StarSystem, PregnancyProbFlagEffectOnSystem.EffectConfig> {
        /// <summary>
        /// Name-based creation, used by the node below.
        /// </summary>
        public static PregnancyProbFlagEffectOnSystem Get(Game game, String configName, StarSystem starSystem) {
            var effect = DisposablePooledObject.Get<PregnancyProbFlagEffectOnSystem>(delegate { return new PregnancyProbFlagEffectOnSystem(); });
            effect.InitializeSimpleFlagEffect(game, configName, starSystem);
            return effect;
        }
        /// <summary>
        /// Same pooling, but initialized from a config object that the caller supplies.
        /// </summary>
        public static PregnancyProbFlagEffectOnSystem Get(Game game, EffectConfig config, StarSystem starSystem) {
            var effect = DisposablePooledObject.Get<PregnancyProbFlagEffectOnSystem>(delegate { return new PregnancyProbFlagEffectOnSystem(); });
            effect.InitializeSimpleFlagEffect(game, config, starSystem);
            return effect;
        }

        /// <summary>
        /// Protected, so instances come from Get while subclasses may still derive.
        /// </summary>
        protected PregnancyProbFlagEffectOnSystem() { }

        /// <summary>
        /// Returns the configured amount; subclasses may override this.
        /// </summary>
        public virtual float GetAmount() { return this.Config.Amount; }

        public class EffectConfig : SimpleFlagEffectConfigWithAmount {
            /// <summary>
            /// Template worded for inhabitants; reasonScript and amount pass straight through to
            /// the base.
            /// </summary>
            public EffectConfig(String configName, String reasonScript, float amount)
                : base(configName, "<av>{Amount}%</av> Fertility of Inhabitants", reasonScript, amount) {
            }
        }
    }

    [UseReadableName("Pregnancy Probability (Location)")]
    internal class PregnancyProbFlagEffectOnSystemNode : SimpleFlagEffectWithAmountNode<StarSystem, PregnancyProbFlagEffectOnSystem, PregnancyProbFlagEffectOnSystem.EffectConfig> {
        /// <summary>
        /// Percentage modifier with 0, -10000 and 10000, matching the other pregnancy probability
        /// nodes.
        /// </summary>
        public PregnancyProbFlagEffectOnSystemNode()
            : base(0, -10000, 10000, ModifierType.PercentageModifier) { }

        /// <summary>
        /// Names the new config with TextKey, the same key that Get uses.
        /// </summary>
        protected override PregnancyProbFlagEffectOnSystem.EffectConfig GetConfig(String reasonDescriptionScript, float amount) { return new PregnancyProbFlagEffectOnSystem.EffectConfig(TextKey, reasonDescriptionScript, amount); }

        public override IFlagEffect Get(StarSystem starSystem) { return PregnancyProbFlagEffectOnSystem.Get(this.Game, TextKey, starSystem); }
    }
}
