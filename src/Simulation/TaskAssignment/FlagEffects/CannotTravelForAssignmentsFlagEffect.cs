/*
 * A character flag effect that stops the character travelling for assignments. Pooled instances
 * come from two Get overloads, one taking a config name and one taking a config object. When the
 * effect is added, it queues an event that switches the character's current assignment from moving
 * to not moving.
 */
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Simulation.Flags;

namespace Telmetra.StarDynasties.Engine.Simulation.TaskAssignment.FlagEffects {
    class CannotTravelForAssignmentsFlagEffect : SimpleFlagEffect<Character, CannotTravelForAssignmentsFlagEffect.EffectConfig> {

        public class EffectConfig : SimpleFlagEffectConfig {
            public EffectConfig(string configName, string reasonScript)
                : base(configName, Parameters.GetString("Assignment.CannotTravelForAssignmentsFlagEffect.FlagScript", true), reasonScript) {

            }
        }

        public static CannotTravelForAssignmentsFlagEffect Get(Game game, string configName, Character character) {
            // DisposablePooledObject supplies the instance, with the lambda giving it a
            // constructor. InitializeSimpleFlagEffect then binds the game, config and character,
            // which must happen before the instance is used.
            var ret = DisposablePooledObject.Get(() => new CannotTravelForAssignmentsFlagEffect());
            ret.InitializeSimpleFlagEffect(game, configName, character);
            return ret;
        }

        public static CannotTravelForAssignmentsFlagEffect Get(Game game, EffectConfig config, Character character) {
            var ret = DisposablePooledObject.Get(() => new CannotTravelForAssignmentsFlagEffect());
            ret.InitializeSimpleFlagEffect(game, config, character);
            return ret;
        }

        /// <summary>
        /// The constructor is protected, so outside code gets instances only through Get.
        /// </summary>
        protected CannotTravelForAssignmentsFlagEffect() {

        }

        public override void Added() {
            base.Added();
            //when added, check if character is moving, in which case stop the character immediately
            Game.Events.QueueEvent(()=>{
                var ch = Entity;
                if (ch != null) {
                    var flags = ch.Get<EntityFlags>();
                    if(flags != null && flags.HasFlagEffect<CannotTravelForAssignmentsFlagEffect>()){
                        var chAssignment = ch.Get<CharacterAssignment>();
                        if(chAssignment != null && chAssignment.CurrentAssignment != null && 
                           chAssignment.CurrentAssignment.AssigneeLocation == AssigneeLocation.Moving){
                            //do an assignment switch
                            chAssignment.CurrentAssignment.SetAssigneeLocation(AssigneeLocation.NotMoving);
                        }
                    }
                }
            });
        }
    }
}
