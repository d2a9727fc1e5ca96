/*
 * Holds a house-level percentage modifier for the effectiveness of enemy security assignments. It
 * exposes a public CalculateMultiplier that takes no assignment and applies whenever its amount is
 * non-zero. Pooled instances come from the static Get overloads, bound to the game, a config and
 * the house. The calculation calls PrepConfig, converts the amount to a fraction, and can write a
 * rounded, colour-coded line, tagged " Target: ", followed by the parsed reason. The node class
 * adds no inputs beyond the amount range and builds configs and effects by its text key.
 */
using Telmetra.StarDynasties.Engine.Creator;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Simulation.Flags;
using Telmetra.StarDynasties.Engine.Simulation.Flags.Creator;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.TaskAssignment.FlagEffects
{
    /// <summary>
    /// Unlike the other effectiveness effects, this class does not implement
    /// IEffectivenessMultiplierFlagEffect. Callers reach its calculation directly through the
    /// public method.
    /// </summary>
    internal class EnemySecurityAssignmentEffectivenessModifierOnHouseFlagEffect : SimpleFlagEffect<House, EnemySecurityAssignmentEffectivenessModifierOnHouseFlagEffect.EffectConfig>
    {
        public static EnemySecurityAssignmentEffectivenessModifierOnHouseFlagEffect Get(Game game, string configName, House house)
        {
            // Binds a pooled instance to the game, the named config and the house.
            EnemySecurityAssignmentEffectivenessModifierOnHouseFlagEffect effect = DisposablePooledObject.Get(() => new EnemySecurityAssignmentEffectivenessModifierOnHouseFlagEffect());
            effect.InitializeSimpleFlagEffect(game, configName, house);
            return effect;
        }

        /// <summary>
        /// Same as the named overload, for a config object already in hand.
        /// </summary>
        public static EnemySecurityAssignmentEffectivenessModifierOnHouseFlagEffect Get(Game game, EffectConfig config, House house)
        {
            EnemySecurityAssignmentEffectivenessModifierOnHouseFlagEffect effect = DisposablePooledObject.Get(() => new EnemySecurityAssignmentEffectivenessModifierOnHouseFlagEffect());
            effect.InitializeSimpleFlagEffect(game, config, house);
            return effect;
        }

        protected EnemySecurityAssignmentEffectivenessModifierOnHouseFlagEffect()
        {
        }
        

        /// <summary>
        /// Nothing here checks an assignment, house or character. Any non-zero amount applies, so
        /// -20 returns -0.2, and 0 returns 0 with no text written.
        /// </summary>
        public float CalculateMultiplier(LazyText working, string tabulation)
        {
            float mult = 0;

            PrepConfig();
            if (Config.Amount != 0.0f)
            {
                mult += Config.Amount / 100f;

                if (working != null)
                {
                    // The " Target: " label comes before the reason text. The shown percentage is
                    // rounded, for example -19.6 shows as -20%.
                    working.Append(System.Environment.NewLine + tabulation).AppendColorCodedSigned((float)System.Math.Round(Config.Amount), 0, "%").Append(" Target: ");

                    // Reason parameters come from the effect and its config, in a pooled
                    // dictionary that is released after parsing.
                    using (PooledDictionary<string, object> dictionary = PooledDictionary<string, object>.Get())
                    {
                        Populate(dictionary);
                        Config.Populate(dictionary);
                        Game.ParsingManager.AppendParsedText(Config.ReasonScript, dictionary, working);
                    }
                }
            }

            return mult;
        }

        public class EffectConfig : SimpleFlagEffectConfigWithAmount
        {
            /// <summary>
            /// The fixed description template carries only the amount placeholder.
            /// </summary>
            public EffectConfig(string configName, string reasonScript, float amount)
                : base(configName, "<av>{Amount}%</av> to Enemy Security Assignment Effectiveness", reasonScript, amount)
            {
            }
        }
    }

    [UseReadableName("Enemy Security Assignment Effectiveness Modifier")]
    internal class EnemySecurityAssignmentEffectivenessModifierOnHouseFlagEffectNode : SimpleFlagEffectWithAmountNode<House, EnemySecurityAssignmentEffectivenessModifierOnHouseFlagEffect, EnemySecurityAssignmentEffectivenessModifierOnHouseFlagEffect.EffectConfig>
    {
        public EnemySecurityAssignmentEffectivenessModifierOnHouseFlagEffectNode()
            : base(0.0f, -100f, 100f, ModifierType.PercentageModifier)
        {
        }

        protected override EnemySecurityAssignmentEffectivenessModifierOnHouseFlagEffect.EffectConfig GetConfig(string reasonDescriptionScript, float amount)
        {
            return new EnemySecurityAssignmentEffectivenessModifierOnHouseFlagEffect.EffectConfig(TextKey, reasonDescriptionScript, amount);
        }

        public override IFlagEffect Get(House house)
        {
            // The effect is looked up by TextKey, so it takes whatever config is registered under
            // that name.
            return EnemySecurityAssignmentEffectivenessModifierOnHouseFlagEffect.Get(Game, TextKey, house);
        }
    }
}
