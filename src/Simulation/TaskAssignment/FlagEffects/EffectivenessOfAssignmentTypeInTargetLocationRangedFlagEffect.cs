/*
 * A star-system flag effect that spreads an effectiveness amount for one assignment type across
 * colonized systems within Range of its source system. Added and Removed both gather the systems
 * in range from MapDom and make sure the source system is included. They then add or remove this
 * one instance on each colonized system's EntityFlags, so a single instance sits on several
 * systems. CalculateModifier pays out only on the copy held by the assignment's target location,
 * and only when the character's home system shares a domain with the source.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Flags;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.TaskAssignment.FlagEffects {
    class EffectivenessOfAssignmentTypeInTargetLocationRangedFlagEffect : SimpleFlagEffect<StarSystem, EffectivenessOfAssignmentTypeInTargetLocationRangedFlagEffect.EffectConfig>,
       IEffectivenessModifierFlagEffect {

        public class EffectConfig : SimpleFlagEffectConfigWithAmount {
            /// <summary>
            /// The editor nodes round Range from a float to an int before it is stored here.
            /// </summary>
            public readonly int Range;
            public readonly Type AssignmentType;

            public EffectConfig(string configName, string reasonScript, float amount, int range, Type assignmentType)
                : base(configName, Parameters.GetString("Assignment.EffectivenessOfTypeInLocationRangedFlagEffect.Description", true), 
                    Parameters.GetString("Assignment.EffectivenessOfTypeInLocationRangedFlagEffect.Description.Short", true), reasonScript, amount) {
                this.Range = range;
                this.AssignmentType = assignmentType;
            }

            public override void Populate(Dictionary<string, object> textDictionary) {
                base.Populate(textDictionary);
                // This exposes Range to the description and reason scripts.
                textDictionary["Range"] = Range;
            }
        }

        public static EffectivenessOfAssignmentTypeInTargetLocationRangedFlagEffect Get(Game game, EffectConfig config, StarSystem starSystem) {
            var ret = DisposablePooledObject.Get(() => new EffectivenessOfAssignmentTypeInTargetLocationRangedFlagEffect());
            ret.InitializeSimpleFlagEffect(game, config, starSystem);
            return ret;
        }

        public static EffectivenessOfAssignmentTypeInTargetLocationRangedFlagEffect Get(Game game, string configName, StarSystem starSystem) {
            var ret = DisposablePooledObject.Get(() => new EffectivenessOfAssignmentTypeInTargetLocationRangedFlagEffect());
            ret.InitializeSimpleFlagEffect(game, configName, starSystem);
            return ret;
        }

        /// <summary>
        /// StarSystem is always the source system the effect was created for, even when it is
        /// evaluated on another system's flags. The flaggedEntity argument is what tells those
        /// copies apart.
        /// </summary>
        public StarSystem StarSystem {
            get {
                return Entity;
            }
        }

        public float EffectivenessBonus {
            get {
                return Config.Amount;
            }
        }

        public string ReasonScript {
            get {
                return Config.ReasonScript;
            }
        }


        /// <summary>
        /// The constructor is private, so instances come only from the two Get overloads.
        /// </summary>
        private EffectivenessOfAssignmentTypeInTargetLocationRangedFlagEffect() {

        }

        public override void Populate(Dictionary<string, object> textDictionary) {
            base.Populate(textDictionary);
            textDictionary["AssignmentTypeName"] = Game.Domains.Get<AssignmentDom>().GetName(Config.AssignmentType);
        }

        public override void Added() {
            if (this.StarSystem != null) {
                var mapDom = Game.Domains.Get<MapDom>();
                using (var systems = PooledList<StarSystem>.Get()) {
                    mapDom.GetWithinRange.AppendWithinRange(this.StarSystem, Config.Range, false, false, true, false, systems);
                    // The source system is added only if the range query left it out, so it is
                    // never listed twice. With a Range of 0, the source system is still covered.
                    if (!systems.Contains(this.StarSystem)) {
                        systems.Add(this.StarSystem);
                    }
                    for (int i = 0; i < systems.Count; i++) {
                        var starSystem = systems[i];
                        // Uncolonized systems, and systems without EntityFlags, are skipped and
                        // never get a copy.
                        if (starSystem.IsColonized) {
                            var flags = starSystem.Get<EntityFlags>();
                            if (flags != null) {
                                flags.AddFlagEffect(this);
                            }
                        }
                    }
                }
            }
        }

        public override void Removed() {
            if (this.StarSystem != null) {
                var mapDom = Game.Domains.Get<MapDom>();
                using (var systems = PooledList<StarSystem>.Get()) {
                    // The set of systems is recomputed here rather than remembered from Added. It
                    // matches the set from Added only if the range results and colonization have
                    // not changed in between.
                    mapDom.GetWithinRange.AppendWithinRange(this.StarSystem, Config.Range, false, false, true, false, systems);
                    if (!systems.Contains(this.StarSystem)) {
                        systems.Add(this.StarSystem);
                    }

                    for (int i = 0; i < systems.Count; i++) {
                        var starSystem = systems[i];
                        if (starSystem.IsColonized) {
                            var flags = starSystem.Get<EntityFlags>();
                            if (flags != null) {
                                flags.RemoveFlagEffect(this);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For example, take a source system A with a range of 2 and a colonized system B inside
        /// that range. An assignment of the configured type that targets B gets Amount once,
        /// through B's copy. The copies on other systems fail the flaggedEntity test, so the amount
        /// is not counted more than once.
        /// </summary>
        float IEffectivenessModifierFlagEffect.CalculateModifier(Assignment assignment, Character character, bool isAtLocation, Entity flaggedEntity, LazyText working, string tabulation) {
            float ret = 0;
            PrepConfig();
            if (assignment.GetType() == Config.AssignmentType && flaggedEntity == assignment.GetTargetLocation()) {
                var coreDomain = this.Game.Domains.Get<CoreDom>();
                var homeSystem = character.GetHomeSystem();
                // The character's home system and the source system must be members of the same
                // domain, as CoreDom's traversal reports it.
                if (coreDomain.Traversal.AreMembersOfSameDomain(homeSystem, this.StarSystem)) {
                    ret += Config.Amount;
                    //LOG out info
                    if (working != null) {
                        // The log rounds the amount to an int with banker's rounding, so 12.5
                        // shows as +12, while the full unrounded Amount is still returned.
                        working.Append(Environment.NewLine + tabulation).AppendColorCodedSigned((int)Math.Round(Config.Amount)).Append(" ");
                        using (var dict = PooledDictionary<string, object>.Get()) {
                            this.Populate(dict);
                            Config.Populate(dict);
                            Game.ParsingManager.AppendParsedText(Config.ReasonScript, dict, working);
                        }
                    }
                }
            }
            return ret;
        }

    }
}
