/*
 * Provides a flag effect that adds one percentage to every assignment of its house, whatever the
 * assignment's role, together with the story-editor node that creates it. Flags get a pooled
 * instance through a Get overload that takes either a config object or a config name.
 * CalculateMultiplier then turns the configured amount into a fraction and, when asked, writes an
 * explanatory line with the reason script into a working text.
 */
using Telmetra.StarDynasties.Engine.Configuration;
using Telmetra.StarDynasties.Engine.Creator;
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Simulation.Flags;
using Telmetra.StarDynasties.Engine.Simulation.Flags.Creator;
using Telmetra.StarDynasties.Engine.Simulation.Roles;
using Telmetra.StarDynasties.Engine.Simulation.TaskAssignment;
using Telmetra.StarDynasties.Engine.Text;
using System;

namespace Telmetra.StarDynasties.Engine.Simulation.TaskAssignment
{
    internal class EffectivenessMultiplierOnHouseFlagEffect : SimpleFlagEffect<House, EffectivenessMultiplierOnHouseFlagEffect.EffectConfig>, IEffectivenessMultiplierFlagEffect
    {
        public static EffectivenessMultiplierOnHouseFlagEffect Get(Game game, string configName, House house)
        {
            EffectivenessMultiplierOnHouseFlagEffect effect = Memory.DisposablePooledObject.Get<EffectivenessMultiplierOnHouseFlagEffect>(() => new EffectivenessMultiplierOnHouseFlagEffect());
            effect.InitializeSimpleFlagEffect(game, configName, house);
            return effect;
        }

        public static EffectivenessMultiplierOnHouseFlagEffect Get(Game game, EffectivenessMultiplierOnHouseFlagEffect.EffectConfig config, House house)
        {
            EffectivenessMultiplierOnHouseFlagEffect effect = Memory.DisposablePooledObject.Get<EffectivenessMultiplierOnHouseFlagEffect>(() => new EffectivenessMultiplierOnHouseFlagEffect());
            effect.InitializeSimpleFlagEffect(game, config, house);
            return effect;
        }

        protected EffectivenessMultiplierOnHouseFlagEffect() { }

        /// <summary>
        /// Returns 0 unless the assignment belongs to the effect's house and the amount is
        /// non-zero. Otherwise it returns amount / 100, so 10 gives 0.10 and -20 gives -0.20.
        /// PrepConfig must run before Config is read.
        /// </summary>
        float IEffectivenessMultiplierFlagEffect.CalculateMultiplier(Assignment assignment, Character character, bool isAtLocation, Text.LazyText working, string tabulation)
        {
            float multiplier = 0.0f;

            PrepConfig();

            if (assignment.House == Entity && Config.Amount != 0f)
            {
                multiplier += Config.Amount / 100f;
                
                // Runs only when an explanation is requested. It appends a new line indented by
                // tabulation, then the amount rounded to a signed whole percent, then the reason
                // script parsed with values from both the effect and its config. The pooled
                // dictionary is released after parsing.
                if (working != null)
                {
                    working.Append(Environment.NewLine + tabulation).AppendColorCodedSigned((int)Math.Round(Config.Amount), 0, "%").Append(" ");
                    using (var textDictionary = PooledDictionary<string, object>.Get())
                    {
                        Populate(textDictionary);
                        Config.Populate(textDictionary);
                        Game.ParsingManager.AppendParsedText(Config.ReasonScript, textDictionary, working);
                    }
                }                
            }

            return multiplier;
        }

        public class EffectConfig : SimpleFlagEffectConfigWithAmount
        {
            /// <summary>
            /// Unlike the role-based variant, this description template names no role and the
            /// config adds no extra text values.
            /// </summary>
            public EffectConfig(string configName, string reasonScript, float amount)
                : base(configName, "<av>{Amount}%</av> to Effectiveness", reasonScript, amount) { }
        }
    }

    [UseReadableName("Effectiveness In Assignments (Members)")]
    internal class EffectivenessMultiplierOnHouseFlagEffectNode : SimpleFlagEffectWithAmountNode<House, EffectivenessMultiplierOnHouseFlagEffect, EffectivenessMultiplierOnHouseFlagEffect.EffectConfig>
    {
        /// <summary>
        /// Passes 0, -100 and 100 to the base with a percentage modifier type, the same values the
        /// role-based node uses.
        /// </summary>
        public EffectivenessMultiplierOnHouseFlagEffectNode() : base(0, -100, 100, ModifierType.PercentageModifier) { }

        protected override EffectivenessMultiplierOnHouseFlagEffect.EffectConfig GetConfig(string reasonDescriptionScript, float amount)
        {
            return new EffectivenessMultiplierOnHouseFlagEffect.EffectConfig(TextKey, reasonDescriptionScript, amount);
        }

        public override IFlagEffect Get(House house)
        {
            // Creates the effect by TextKey through the name overload.
            return EffectivenessMultiplierOnHouseFlagEffect.Get(Game, TextKey, house);
        }
    }    
}
