/*
 * An editor node for the ruling-house effectiveness effect on a star system. It holds an
 * assignment-type selector, builds the config under TextKey with the chosen type, and Get looks
 * the effect up by that same key.
 */
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Simulation.Flags;
using Telmetra.StarDynasties.Engine.Simulation.Flags.Creator;
using Telmetra.StarDynasties.Engine.Simulation.Installations.Creator;
using Telmetra.StarDynasties.Engine.Simulation.TaskAssignment.Creator;
using Telmetra.StarDynasties.Engine.Creator;

namespace Telmetra.StarDynasties.Engine.Simulation.TaskAssignment.FlagEffects {
    [UseReadableName("Effectiveness In Specific Assignment for Ruling House")]
    class EffectivenessModifierInAssignmentOnRulingHouseFlagEffectNode : SimpleFlagEffectWithAmountNode<StarSystem, EffectivenessModifierInAssignmentOnRulingHouseFlagEffect, EffectivenessModifierInAssignmentOnRulingHouseFlagEffect.EffectConfig> {

        /// <summary>
        /// The selector is assigned once in the constructor, at the same time it is added as a
        /// fixed child.
        /// </summary>
        private readonly AssignmentTypeSelection TypeSelector;

        /// <summary>
        /// SimpleModifier matches how CalculateModifier uses the amount: it is added as a flat
        /// value, not a percentage.
        /// </summary>
        public EffectivenessModifierInAssignmentOnRulingHouseFlagEffectNode() : base(0f, -100f, 100f, ModifierType.SimpleModifier) {
            AddFixedChild(TypeSelector = new AssignmentTypeSelection());
        }

        protected override EffectivenessModifierInAssignmentOnRulingHouseFlagEffect.EffectConfig GetConfig(string reasonDescriptionScript, float amount) {
            return new EffectivenessModifierInAssignmentOnRulingHouseFlagEffect.EffectConfig(TextKey, reasonDescriptionScript, amount, TypeSelector.GetAssignmentType());
        }

        public override IFlagEffect Get(StarSystem starSystem) {
            return EffectivenessModifierInAssignmentOnRulingHouseFlagEffect.Get(Game, TextKey, starSystem);
        }
    }
}
