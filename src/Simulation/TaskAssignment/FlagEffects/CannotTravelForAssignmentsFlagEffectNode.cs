/*
 * An editor node for the cannot-travel flag. GetConfig builds a config from TextKey and the reason
 * script. Get creates the pooled character effect by looking that config up under TextKey.
 */
using Telmetra.StarDynasties.Engine.Simulation.Flags;
using Telmetra.StarDynasties.Engine.Simulation.Flags.Creator;

namespace Telmetra.StarDynasties.Engine.Simulation.TaskAssignment.FlagEffects {
    class CannotTravelForAssignmentsFlagEffectNode : SimpleFlagEffectNode<Character, CannotTravelForAssignmentsFlagEffect, CannotTravelForAssignmentsFlagEffect.EffectConfig> {
        protected override CannotTravelForAssignmentsFlagEffect.EffectConfig GetConfig(string reasonDescriptionScript) {
            return new CannotTravelForAssignmentsFlagEffect.EffectConfig(TextKey,reasonDescriptionScript);
        }

        public override IFlagEffect Get(Character character) {
            return CannotTravelForAssignmentsFlagEffect.Get(Game, TextKey, character);
        }
    }
}
