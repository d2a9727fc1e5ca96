/*
 * A character flag effect that contributes to the effectiveness multiplier of assignments of one
 * type aimed at a character. CalculateMultiplier returns Amount divided by 100 when both the
 * assignment's exact type and its kind match; otherwise it returns 0. When a working text is
 * supplied, it also appends a colour-coded explanation line. Populate adds the assignment type's
 * display name so the reason and description scripts can use it.
 */
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Simulation.EconomySys;
using Telmetra.StarDynasties.Engine.Simulation.Flags;
using System;
using System.Collections.Generic;
using System.Text;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Memory.Collections;

namespace Telmetra.StarDynasties.Engine.Simulation.TaskAssignment.FlagEffects {
    class EffModByTypeOnTargetCharacterFlagEffect : SimpleFlagEffect<Character, EffModByTypeOnTargetCharacterFlagEffect.EffectConfig>,
     IEffectivenessMultiplierFlagEffect {

        public class EffectConfig : SimpleFlagEffectConfigWithAmount {
            public readonly Type AssignmentType;

            public EffectConfig(string configName, string reasonScript, float amount, Type assignmentType)
                : base(configName, Parameters.GetString("Assignment.EffModByTypeOnTargetCharacterFlagEffect.Description", true), reasonScript, amount) {
                this.AssignmentType = assignmentType;
            }
        }

        public static EffModByTypeOnTargetCharacterFlagEffect Get(Game game, string configName, Character character) {
            var ret = DisposablePooledObject.Get(() => new EffModByTypeOnTargetCharacterFlagEffect());
            ret.InitializeSimpleFlagEffect(game, configName, character);
            return ret;
        }

        public static EffModByTypeOnTargetCharacterFlagEffect Get(Game game, EffectConfig config, Character character) {
            var ret = DisposablePooledObject.Get(() => new EffModByTypeOnTargetCharacterFlagEffect());
            ret.InitializeSimpleFlagEffect(game, config, character);
            return ret;
        }


        /// <summary>
        /// For example, an Amount of 25 returns 0.25, and an Amount of -12.6 returns -0.126 while
        /// the log shows -13%. PrepConfig runs before Config is read.
        /// </summary>
        float IEffectivenessMultiplierFlagEffect.CalculateMultiplier(Assignment assignment, Character character, bool isAtLocation, LazyText working, string tabulation) {
            float ret = 0;
            PrepConfig();
            // Both conditions must hold: the runtime type must equal Config.AssignmentType
            // exactly, and the assignment must be an AssignmentOnCharacter.
            if (assignment.GetType() == Config.AssignmentType && assignment is AssignmentOnCharacter) {
                ret += Config.Amount / 100f;
                //LOG out info
                if (working != null) {
                    working.Append(Environment.NewLine + tabulation).AppendColorCodedSigned((float)Math.Round(Config.Amount), 0, "%").Append(" ");
                    // The pooled dictionary is filled by the effect and then by its config. It
                    // feeds the reason script and is released when the using block ends.
                    using (var dict = PooledDictionary<string, object>.Get()) {
                        this.Populate(dict);
                        Config.Populate(dict);
                        Game.ParsingManager.AppendParsedText(Config.ReasonScript, dict, working);
                    }
                }
            }
            return ret;
        }

        public override void Populate(Dictionary<string, object> textDictionary) {
            base.Populate(textDictionary);
            // This makes the key AssignmentTypeName available to text scripts.
            textDictionary["AssignmentTypeName"] = Game.Domains.Get<AssignmentDom>().GetName(Config.AssignmentType);
        }
    }
}
