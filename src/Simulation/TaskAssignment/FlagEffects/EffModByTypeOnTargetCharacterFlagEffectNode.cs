/*
 * An editor node, listed under a readable name, that creates the per-character effectiveness
 * effect. It has an assignment-type selector child, and its config pairs TextKey with the chosen
 * type. Get looks the effect up under TextKey.
 */
using Telmetra.StarDynasties.Engine.Simulation.Flags;
using Telmetra.StarDynasties.Engine.Simulation.Flags.Creator;
using Telmetra.StarDynasties.Engine.Simulation.TaskAssignment.Creator;
using Telmetra.StarDynasties.Engine.Creator;

namespace Telmetra.StarDynasties.Engine.Simulation.TaskAssignment.FlagEffects {
    [UseReadableName("Effectiveness In Assignments Targetting This Character")]
    class EffModByTypeOnTargetCharacterFlagEffectNode : SimpleFlagEffectWithAmountNode<Character, EffModByTypeOnTargetCharacterFlagEffect, EffModByTypeOnTargetCharacterFlagEffect.EffectConfig> {
        private AssignmentTypeSelection AssignmentType;

        /// <summary>
        /// The amount is entered as a percentage, as PercentageModifier indicates. The effect later
        /// divides it by 100, so an entry of 50 adds 0.5 to the multiplier.
        /// </summary>
        public EffModByTypeOnTargetCharacterFlagEffectNode() : base(0f, -100f, 100f, ModifierType.PercentageModifier) {
            AddFixedChild(AssignmentType = new AssignmentTypeSelection());
        }


        protected override EffModByTypeOnTargetCharacterFlagEffect.EffectConfig GetConfig(string reasonDescriptionScript, float amount) {
            return new EffModByTypeOnTargetCharacterFlagEffect.EffectConfig(TextKey, reasonDescriptionScript, amount, AssignmentType.GetAssignmentType());
        }

        public override IFlagEffect Get(Character character) {
            return EffModByTypeOnTargetCharacterFlagEffect.Get(Game, TextKey, character);
        }
    }
}
