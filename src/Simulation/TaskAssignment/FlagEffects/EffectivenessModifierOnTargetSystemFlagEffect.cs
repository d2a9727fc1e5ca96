/*
 * Star-system flag effect that changes assignment effectiveness. It applies only to assignments
 * made by one particular house whose target location is the flagged system. Instances are pooled
 * and initialized either from a config name or from a config object, and release clears the stored
 * house. CalculateMultiplier turns the configured percentage into a fractional bonus. When a text
 * buffer is supplied, it also appends a colour-coded percentage and the parsed reason text.
 */
using System;
using Telmetra.StarDynasties.Engine.Creator;
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Simulation.Flags;
using Telmetra.StarDynasties.Engine.Simulation.Flags.Creator;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.TaskAssignment.FlagEffects
{
    class EffectivenessModifierOnTargetSystemFlagEffect
        : SimpleFlagEffect<StarSystem, EffectivenessModifierOnTargetSystemFlagEffect.EffectConfig>,
        IEffectivenessMultiplierFlagEffect
    {
        public class EffectConfig : SimpleFlagEffectConfigWithAmount
        {
            /// <summary>
            /// The flag script is read from game parameters, so every config of this effect shares
            /// it and only the name, reason script and amount vary.
            /// </summary>
            public EffectConfig(string configName, string reasonScript, float amount)
                : base(configName, Parameters.GetString("Assignment.EffectivenessMultiplierOnHouseFlagEffect.FlagScript"), reasonScript, amount)
            {
            }
        }

        /** The House that is assigning */
        private House House;

        /// <summary>
        /// Gets a pooled instance and initializes it by config name. The overload below takes a
        /// ready config object instead.
        /// </summary>
        public static EffectivenessModifierOnTargetSystemFlagEffect Get(Game game, string configName, StarSystem targetSystem, House house)
        {
            EffectivenessModifierOnTargetSystemFlagEffect effect = DisposablePooledObject.Get(() => new EffectivenessModifierOnTargetSystemFlagEffect());
            effect.InitializeEffectivenessModifierOnTargetSystemFlagEffect(game, configName, targetSystem, house);
            return effect;
        }

        public static EffectivenessModifierOnTargetSystemFlagEffect Get(Game game, EffectivenessModifierOnTargetSystemFlagEffect.EffectConfig config, StarSystem targetSystem, House house)
        {
            EffectivenessModifierOnTargetSystemFlagEffect effect = DisposablePooledObject.Get(() => new EffectivenessModifierOnTargetSystemFlagEffect());
            effect.InitializeEffectivenessModifierOnTargetSystemFlagEffect(game, config, targetSystem, house);
            return effect;
        }

        protected EffectivenessModifierOnTargetSystemFlagEffect()
            : base()
        {
        }

        protected void InitializeEffectivenessModifierOnTargetSystemFlagEffect(Game game, string configName, StarSystem targetSystem, House house)
        {
            InitializeSimpleFlagEffect(game, configName, targetSystem);
            // House is stored after the base initialization; CalculateMultiplier compares it with
            // each assignment's house.
            this.House = house;
        }

        protected void InitializeEffectivenessModifierOnTargetSystemFlagEffect(Game game, EffectivenessModifierOnTargetSystemFlagEffect.EffectConfig config, StarSystem targetSystem, House house)
        {
            InitializeSimpleFlagEffect(game, config, targetSystem);
            this.House = house;
        }

        protected override void OnRelease()
        {
            base.OnRelease();
            // Cleared on release so a pooled instance keeps no house until it is initialized
            // again.
            this.House = null;
        }

        /// <summary>
        /// Returns an additive fraction, not a factor. It returns 0 unless all three conditions
        /// hold.
        /// </summary>
        float IEffectivenessMultiplierFlagEffect.CalculateMultiplier(Assignment assignment, Character character, bool isAtLocation, LazyText working, string tabulation)
        {
            float totalMultiplier = 0;

            // Prepares Config, which every following line reads.
            PrepConfig();

            // All three must hold: the assignment's house is the stored house, its target location
            // is the flagged system, and the amount is non-zero. A zero amount adds nothing and
            // skips the text.
            if (assignment.House == this.House && assignment.GetTargetLocation() == Entity && Config.Amount != 0)
            {
                // Percent to fraction: an amount of 25 adds 0.25, and -40 adds -0.4.
                totalMultiplier += Config.Amount / 100;

                // With no buffer only the number is computed. Tooltip text is built only when a
                // caller asks for it.
                if (working != null)
                {
                    // Shows the amount rounded to a whole percent. Math.Round rounds halves to
                    // even, so 12.5 shows as 12 and 13.5 as 14.
                    working.Append(Environment.NewLine + tabulation)
                        .AppendColorCodedSigned((int)Math.Round(Config.Amount), 0, "%")
                        .Append(" ");

                    // The using block returns the pooled dictionary after parsing.
                    using (PooledDictionary<string, object> textDictionary = PooledDictionary<string, object>.Get())
                    {
                        Populate(textDictionary);
                        // Set after Populate so the reason script can refer to the assigning
                        // house. Config.Populate runs later and can overwrite keys written before
                        // it.
                        textDictionary["AssigningHouse"] = this.House;
                        Config.Populate(textDictionary);
                        Game.ParsingManager.AppendParsedText(Config.ReasonScript, textDictionary, working);
                    }
                }
            }

            // Either 0 or Config.Amount / 100, since only one addition can happen.
            return totalMultiplier;
        }
    }
}
