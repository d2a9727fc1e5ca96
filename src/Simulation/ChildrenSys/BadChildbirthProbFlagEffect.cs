/*
 * Defines a pooled flag effect that attaches a bad-childbirth probability amount to a character,
 * plus a creator node that builds these effects from its text key. The node's GetConfig builds an
 * EffectConfig from a reason script and an amount, while its Get returns a pooled effect set up
 * from the config name alone. Both static Get overloads take an instance from
 * DisposablePooledObject and initialize it before returning it.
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
    internal class BadChildbirthProbFlagEffectOnCharacter : SimpleFlagEffect<Character, BadChildbirthProbFlagEffectOnCharacter.EffectConfig> {
        public static BadChildbirthProbFlagEffectOnCharacter Get(Game game, string configName, Character character) {
            // The initialization call follows the pool lookup, so the returned effect is bound to
            // this game, config name and character before any caller sees it.
            var effect = DisposablePooledObject.Get<BadChildbirthProbFlagEffectOnCharacter>(delegate { return new BadChildbirthProbFlagEffectOnCharacter(); });
            effect.InitializeSimpleFlagEffect(game, configName, character);
            return effect;
        }
        /// <summary>
        /// This overload takes a ready EffectConfig, for callers that hold a config object rather
        /// than a name.
        /// </summary>
        public static BadChildbirthProbFlagEffectOnCharacter Get(Game game, EffectConfig config, Character character) {
            var effect = DisposablePooledObject.Get<BadChildbirthProbFlagEffectOnCharacter>(delegate { return new BadChildbirthProbFlagEffectOnCharacter(); });
            effect.InitializeSimpleFlagEffect(game, config, character);
            return effect;
        }

        /// <summary>
        /// Protected, so instances are created through Get and the pool while subclasses can still
        /// derive.
        /// </summary>
        protected BadChildbirthProbFlagEffectOnCharacter() { }

        /// <summary>
        /// Virtual, so a subclass can compute the amount instead of reading the configured value.
        /// </summary>
        public virtual float GetAmount() { return this.Config.Amount; }

        public class EffectConfig : SimpleFlagEffectConfigWithAmount {
            /// <summary>
            /// The template passed to the base refers to {Amount}, the same amount this constructor
            /// forwards.
            /// </summary>
            public EffectConfig(String configName, String reasonScript, float amount)
                : base(configName, "<av>{Amount}%</av> Probability Of Bad Pregnancy", reasonScript, amount) {
            }
        }
    }

    [UseReadableName("Bad Childbirth Probability")]
    internal class BadChildbirthProbFlagEffectOnCharacterNode : SimpleFlagEffectWithAmountNode<Character, BadChildbirthProbFlagEffectOnCharacter, BadChildbirthProbFlagEffectOnCharacter.EffectConfig> {
        /// <summary>
        /// The base arguments are 0, -10000 and 10000 with a simple modifier type, the same values
        /// the house variant uses.
        /// </summary>
        public BadChildbirthProbFlagEffectOnCharacterNode()
            : base(0, -10000, 10000, ModifierType.SimpleModifier) { }

        protected override BadChildbirthProbFlagEffectOnCharacter.EffectConfig GetConfig(String reasonDescriptionScript, float amount) { return new BadChildbirthProbFlagEffectOnCharacter.EffectConfig(TextKey, reasonDescriptionScript, amount); }

        /// <summary>
        /// Builds the effect from TextKey alone, so it finds its config by name rather than from an
        /// amount given to GetConfig.
        /// </summary>
        public override IFlagEffect Get(Character character) { return BadChildbirthProbFlagEffectOnCharacter.Get(this.Game, TextKey, character); }
    }
}
