/*
 * Configures a star-system flag effect that changes how effective one assignment type is within a
 * range of map steps. The node keeps an assignment-type selector and a range number as fixed
 * children. GetConfig packs their current values and the amount into an EffectConfig. Get builds
 * the pooled effect by looking that config up under TextKey.
 */
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Simulation.Flags;
using Telmetra.StarDynasties.Engine.Simulation.Flags.Creator;
using Telmetra.StarDynasties.Engine.Simulation.Installations.Creator;
using Telmetra.StarDynasties.Engine.Simulation.TaskAssignment.Creator;
using System;

namespace Telmetra.StarDynasties.Engine.Simulation.TaskAssignment.FlagEffects {
    class AssignmentEffectivenessInLocationRangedFlagEffectNode : SimpleFlagEffectWithAmountNode<StarSystem, EffectivenessOfAssignmentTypeInTargetLocationRangedFlagEffect, EffectivenessOfAssignmentTypeInTargetLocationRangedFlagEffect.EffectConfig> {
        private AssignmentTypeSelection AssignmentType;
        private StoryNumberNode Range;

        public AssignmentEffectivenessInLocationRangedFlagEffectNode() : base(ModifierType.PercentageModifier) {
            AddFixedChild(AssignmentType = new AssignmentTypeSelection());
            AddFixedChild(Range = new StoryNumberNode("Range", 4, 0, 100));
        }

        protected override EffectivenessOfAssignmentTypeInTargetLocationRangedFlagEffect.EffectConfig GetConfig(string reasonDescriptionScript, float amount) {
            // The range node yields a float, and Math.Round turns it into the int the config
            // stores. Math.Round uses banker's rounding, so 2.5 becomes 2 and 3.5 becomes 4.
            return new EffectivenessOfAssignmentTypeInTargetLocationRangedFlagEffect.EffectConfig(TextKey, reasonDescriptionScript, amount, (int)Math.Round(Range.GetValue()), AssignmentType.GetAssignmentType());
        }

        public override IFlagEffect Get(StarSystem starSystem) {
            // Get builds no config itself; it passes only TextKey, so it depends on a config
            // registered under that same name.
            return EffectivenessOfAssignmentTypeInTargetLocationRangedFlagEffect.Get(Game, TextKey, starSystem);
        }
    }
}
