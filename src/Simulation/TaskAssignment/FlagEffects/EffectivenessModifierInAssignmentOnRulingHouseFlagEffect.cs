/*
 * A star-system flag effect that adds a flat effectiveness amount to one assignment type. It
 * applies only when the assigning house is ruling and this system is that house's home system.
 * EffectConfig stores the type and carries both a full and a short flag script. CalculateModifier
 * returns Amount when every condition holds and 0 otherwise, and it writes an explanation line
 * when asked.
 */
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Simulation.Flags;
using Telmetra.StarDynasties.Engine.Text;
using System;
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.DomainComponentModel;

namespace Telmetra.StarDynasties.Engine.Simulation.TaskAssignment.FlagEffects {
    class EffectivenessModifierInAssignmentOnRulingHouseFlagEffect : SimpleFlagEffect<StarSystem, EffectivenessModifierInAssignmentOnRulingHouseFlagEffect.EffectConfig>, IEffectivenessModifierFlagEffect {
        public class EffectConfig : SimpleFlagEffectConfigWithAmount {
            public readonly Type AssignmentType;

            public EffectConfig(string configName, string reasonScript, float amount, Type assignmentType)
                : base(configName, Parameters.GetString("Assignment.EffectivenessModifierInAssignmentOnRulingHouseFlagEffect.FlagScript", true)
                    , Parameters.GetString("Assignment.EffectivenessModifierInAssignmentOnRulingHouseFlagEffect.FlagScript.Short", true), reasonScript, amount) {
                this.AssignmentType = assignmentType;
            }

            public override void Populate(Game game, Dictionary<string, object> textDictionary) {
                base.Populate(game, textDictionary);
                // This uses the key Assignment, while the other effects in this folder use
                // AssignmentTypeName.
                textDictionary["Assignment"] = game.Domains.Get<AssignmentDom>().GetName(AssignmentType);
            }
        }

        public static EffectivenessModifierInAssignmentOnRulingHouseFlagEffect Get(Game game, string configName, StarSystem starSystem) {
            var ret = DisposablePooledObject.Get(() => new EffectivenessModifierInAssignmentOnRulingHouseFlagEffect());
            ret.InitializeSimpleFlagEffect(game, configName, starSystem);
            return ret;
        }

        public static EffectivenessModifierInAssignmentOnRulingHouseFlagEffect Get(Game game, EffectConfig config, StarSystem starSystem) {
            var ret = DisposablePooledObject.Get(() => new EffectivenessModifierInAssignmentOnRulingHouseFlagEffect());
            ret.InitializeSimpleFlagEffect(game, config, starSystem);
            return ret;
        }


        protected EffectivenessModifierInAssignmentOnRulingHouseFlagEffect() {

        }

        /// <summary>
        /// The amount is returned unscaled, unlike the multiplier effect, which divides by 100. For
        /// example, an Amount of 7.6 returns 7.6 and the log shows +8.
        /// </summary>
        float IEffectivenessModifierFlagEffect.CalculateModifier(Assignment assignment, Character character, bool isAtLocation, Entity flaggedEntity, LazyText working, string tabulation) {
            float ret = 0;
            PrepConfig();
            // All four conditions must hold. The home system must be the same object as this
            // effect's entity, and the type match is exact. An Amount of 0 returns 0 and writes no
            // log line.
            if (assignment.House.IsRuling() && assignment.House.HomeSystem == this.Entity && Config.Amount != 0 && assignment.GetType() == Config.AssignmentType) {
                ret += Config.Amount;
                //LOG out info
                if (working != null) {
                    working.Append(Environment.NewLine + tabulation).AppendColorCodedSigned((int)Math.Round(Config.Amount)).Append(" ");
                    using (var dict = PooledDictionary<string, object>.Get()) {
                        this.Populate(dict);
                        Config.Populate(dict);
                        Game.ParsingManager.AppendParsedText(Config.ReasonScript, dict, working);
                    }
                }
            }
            return ret;
        }

    }
}
