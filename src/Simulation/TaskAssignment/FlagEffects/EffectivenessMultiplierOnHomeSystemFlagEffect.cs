/*
 * Flag effect on a star system that adds a configured percentage to effectiveness in assignments
 * belonging to houses whose home system it is. Pooled instances come from the static Get methods,
 * set up either by config name or by a ready config. CalculateMultiplier returns Amount/100 on a
 * match and 0 otherwise. It also appends a rounded percentage and the parsed reason to any
 * supplied LazyText. The editor node builds configs and effects keyed by its TextKey.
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
    /// Gives a bonus or penalty to the efffectiveness of a character when carrying out tasks at their home system
    /// </summary>
    internal class EffectivenessMultiplierOnHomeSystemFlagEffect : SimpleFlagEffect<StarSystem, EffectivenessMultiplierOnHomeSystemFlagEffect.EffectConfig>, IEffectivenessMultiplierFlagEffect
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


        public static EffectivenessMultiplierOnHomeSystemFlagEffect Get(Game game, string configName, StarSystem homeSystem)
        {
            var result = DisposablePooledObject.Get(() => new EffectivenessMultiplierOnHomeSystemFlagEffect());
            result.InitializeSimpleFlagEffect(game, configName, homeSystem);
            return result;
        }

        public static EffectivenessMultiplierOnHomeSystemFlagEffect Get(Game game, EffectivenessMultiplierOnHomeSystemFlagEffect.EffectConfig config, StarSystem homeSystem)
        {
            var result = DisposablePooledObject.Get(() => new EffectivenessMultiplierOnHomeSystemFlagEffect());
            result.InitializeSimpleFlagEffect(game, config, homeSystem);
            return result;
        }


        /// <summary>
        /// Protected, so code outside the class hierarchy obtains instances through the pooled Get
        /// methods.
        /// </summary>
        protected EffectivenessMultiplierOnHomeSystemFlagEffect()
        {
        }


        float IEffectivenessMultiplierFlagEffect.CalculateMultiplier(Assignment assignment, Character character, bool isAtLocation, LazyText working, string tabulation)
        {
            var multiplier = 0f;
            PrepConfig();

            // Any assignment of a house whose HomeSystem is this system matches, whoever the
            // assignee is and wherever the assignment's target lies.
            if (assignment.House.HomeSystem == this.Entity)
            {
                if (Config.Amount != 0)
                {
                    // Worked example: an Amount of 20 gives 0.2, and an Amount of -7.5 gives
                    // -0.075 here while the text shows -8.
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

    [UseReadableName("Effectiveness In Assignments (Home System)")]
    class EffectivenessMultiplierOnHomeSystemFlagEffectNode : SimpleFlagEffectWithAmountNode<StarSystem, EffectivenessMultiplierOnHomeSystemFlagEffect, EffectivenessMultiplierOnHomeSystemFlagEffect.EffectConfig>
    {
        public EffectivenessMultiplierOnHomeSystemFlagEffectNode()
            : base(0f, -100, 100, ModifierType.PercentageModifier)
        {
        }

        protected override EffectivenessMultiplierOnHomeSystemFlagEffect.EffectConfig GetConfig(string reasonDescriptionScript, float amount)
        {
            // The config name is the node's TextKey, the same key Get uses to initialise the
            // effect for a given home system.
            return new EffectivenessMultiplierOnHomeSystemFlagEffect.EffectConfig(TextKey, reasonDescriptionScript, amount);
        }

        public override IFlagEffect Get(StarSystem homeSystem)
        {
            return EffectivenessMultiplierOnHomeSystemFlagEffect.Get(Game, TextKey, homeSystem);
        }
    }

    #endregion

}
