/*
 * Flag effect on a character that adds a configured percentage to that character's effectiveness
 * in assignments. Pooled instances come from the static Get methods, set up either by config name
 * or by a ready config. CalculateMultiplier returns Amount/100 when the assignment's assignee is
 * the flagged character and 0 otherwise. It also appends a rounded percentage and the parsed
 * reason to any supplied LazyText. The editor node builds configs and effects keyed by its
 * TextKey.
 */
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Simulation.Flags;
using Telmetra.StarDynasties.Engine.Simulation.Flags.Creator;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Creator;
using System;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Simulation.TaskAssignment.FlagEffects
{
    /// <summary>
    /// Gives a bonus or penalty to the efffectiveness of certain characters when carrying out tasks
    /// </summary>
    internal class EffectivenessMultiplierOnCharacterFlagEffect : SimpleFlagEffect<Character, EffectivenessMultiplierOnCharacterFlagEffect.EffectConfig>, IEffectivenessMultiplierFlagEffect
    {
        /// <summary>
        /// Holds the percentage Amount together with a reason script. Its display template shows
        /// the amount followed by '%'.
        /// </summary>
        public class EffectConfig : SimpleFlagEffectConfigWithAmount
        {
            public EffectConfig(string configName, string reasonScript, float amount)
                : base(configName, "<av>{Amount}%</av> to Effectiveness", reasonScript, amount)
            {
            }
        }


        public static EffectivenessMultiplierOnCharacterFlagEffect Get(Game game, string configName, Character character)
        {
            var result = DisposablePooledObject.Get(() => new EffectivenessMultiplierOnCharacterFlagEffect());
            result.InitializeSimpleFlagEffect(game, configName, character);
            return result;
        }

        public static EffectivenessMultiplierOnCharacterFlagEffect Get(Game game, EffectivenessMultiplierOnCharacterFlagEffect.EffectConfig config, Character character)
        {
            var result = DisposablePooledObject.Get(() => new EffectivenessMultiplierOnCharacterFlagEffect());
            result.InitializeSimpleFlagEffect(game, config, character);
            return result;
        }


        /// <summary>
        /// Protected, so code outside the class hierarchy obtains instances through the pooled Get
        /// methods.
        /// </summary>
        protected EffectivenessMultiplierOnCharacterFlagEffect()
        {
        }


        float IEffectivenessMultiplierFlagEffect.CalculateMultiplier(Assignment assignment, Character character, bool isAtLocation, LazyText working, string tabulation)
        {
            var multiplier = 0f;
            PrepConfig();

            // Only the assignment's Assignee is compared with the flagged character.
            if (assignment.Assignee == this.Entity)
            {
                if (Config.Amount != 0)
                {
                    // Worked example: an Amount of 15 gives 0.15, and an Amount of -12.6 gives
                    // -0.126 here while the text shows -13.
                    multiplier += Config.Amount / 100f;
                    if (working != null)
                    {
                        // The shown figure is rounded with Math.Round, cast to int and then back
                        // to float, so the text can differ slightly from the fraction applied.
                        working.Append(Environment.NewLine + tabulation).AppendColorCodedSigned((float)(int)System.Math.Round(Config.Amount), 0, "%").Append(" ");
                        // The pooled dictionary is filled from the effect and then from its
                        // config, and is released at the end of the using block.
                        using (var parsingVars = PooledDictionary<string, object>.Get())
                        {
                            this.Populate(parsingVars);
                            Config.Populate(parsingVars);
                            this.Game.ParsingManager.AppendParsedText(Config.ReasonScript, parsingVars, working);
                        }
                    }
                }

            }

            return multiplier;
        }
    }

    #region Node

    [UseReadableName("Effectiveness In Assignments")]
    class EffectivenessMultiplierOnCharacterEffectNode : SimpleFlagEffectWithAmountNode<Character, EffectivenessMultiplierOnCharacterFlagEffect, EffectivenessMultiplierOnCharacterFlagEffect.EffectConfig>
    {
        public EffectivenessMultiplierOnCharacterEffectNode()
            : base(0f, -100, 100, ModifierType.PercentageModifier)
        {
        }

        protected override EffectivenessMultiplierOnCharacterFlagEffect.EffectConfig GetConfig(string reasonDescriptionScript, float amount)
        {
            // The config name is the node's TextKey, the same key Get uses to initialise the
            // effect.
            return new EffectivenessMultiplierOnCharacterFlagEffect.EffectConfig(TextKey, reasonDescriptionScript, amount);
        }

        public override IFlagEffect Get(Character character)
        {
            return EffectivenessMultiplierOnCharacterFlagEffect.Get(Game, TextKey, character);
        }
    }

    #endregion

}
