/*
 * A pooled flag effect that gives a character a pregnancy probability amount, plus the creator
 * node that turns a reason script and an amount into its config. Both static Get overloads take an
 * instance from DisposablePooledObject and initialize it, one by config name and one by config
 * object; the node uses the name overload with its TextKey. The layout matches the bad-childbirth
 * character effect, differing in the template text and in the node's percentage modifier type.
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
    internal class PregnancyProbFlagEffectOnCharacter : SimpleFlagEffect<Character, PregnancyProbFlagEffectOnCharacter.EffectConfig> {
        /// <summary>
        /// Name-based overload; the node calls it with its TextKey.
        /// </summary>
        public static PregnancyProbFlagEffectOnCharacter Get(Game game, string configName, Character character) {
            var effect = DisposablePooledObject.Get<PregnancyProbFlagEffectOnCharacter>(delegate { return new PregnancyProbFlagEffectOnCharacter(); });
            effect.InitializeSimpleFlagEffect(game, configName, character);
            return effect;
        }
        /// <summary>
        /// Config-object overload, for a config built in code rather than found by name.
        /// </summary>
        public static PregnancyProbFlagEffectOnCharacter Get(Game game, EffectConfig config, Character character) {
            var effect = DisposablePooledObject.Get<PregnancyProbFlagEffectOnCharacter>(delegate { return new PregnancyProbFlagEffectOnCharacter(); });
            effect.InitializeSimpleFlagEffect(game, config, character);
            return effect;
        }

        /// <summary>
        /// Protected, so creation goes through Get while subclasses can still derive.
        /// </summary>
        protected PregnancyProbFlagEffectOnCharacter() { }

        /// <summary>
        /// Reads the amount held by the initialized config; virtual, so a subclass can change it.
        /// </summary>
        public virtual float GetAmount() { return this.Config.Amount; }

        public class EffectConfig : SimpleFlagEffectConfigWithAmount {
            /// <summary>
            /// The {Amount} placeholder in the template refers to the amount forwarded to the base.
            /// </summary>
            public EffectConfig(String configName, String reasonScript, float amount)
                : base(configName, "<av>{Amount}%</av> Probability of Having Child", reasonScript, amount) {
            }
        }
    }

    [UseReadableName("Pregnancy Probability")]
    internal class PregnancyProbFlagEffectOnCharacterNode : SimpleFlagEffectWithAmountNode<Character, PregnancyProbFlagEffectOnCharacter, PregnancyProbFlagEffectOnCharacter.EffectConfig> {
        /// <summary>
        /// Percentage modifier here, where the bad-childbirth nodes pass a simple modifier; the
        /// other arguments are 0, -10000 and 10000.
        /// </summary>
        public PregnancyProbFlagEffectOnCharacterNode()
            : base(0, -10000, 10000, ModifierType.PercentageModifier) { }

        protected override PregnancyProbFlagEffectOnCharacter.EffectConfig GetConfig(String reasonDescriptionScript, float amount) { return new PregnancyProbFlagEffectOnCharacter.EffectConfig(TextKey, reasonDescriptionScript, amount); }

        /// <summary>
        /// The returned effect is bound to the node's game and text key, not to any amount given to
        /// GetConfig.
        /// </summary>
        public override IFlagEffect Get(Character character) { return PregnancyProbFlagEffectOnCharacter.Get(this.Game, TextKey, character); }
    }
}
