/*
 * Editor node that configures the at-location effectiveness modifier for a star system. It holds a
 * fixed link to the assigning house. It builds the effect's config from its text key, reason
 * script and amount, and creates pooled effect instances bound to the target system and the linked
 * house.
 */
using Telmetra.StarDynasties.Engine.Creator;
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.Simulation.Flags.Creator;
using Telmetra.StarDynasties.Engine.Simulation.Flags;

namespace Telmetra.StarDynasties.Engine.Simulation.TaskAssignment.FlagEffects
{
    [UseReadableName("Effectiveness In Assignments (At Location)")]
    class EffectivenessModifierOnTargetSystemFlagEffectNode
        : SimpleFlagEffectWithAmountNode<StarSystem, EffectivenessModifierOnTargetSystemFlagEffect, EffectivenessModifierOnTargetSystemFlagEffect.EffectConfig>
    {
        /// <summary>
        /// Supplies the house that an assignment must belong to for the effect to count.
        /// </summary>
        private Link<House> AssigningHouseLink;

        /// <summary>
        /// The amount is a percentage, which the effect divides by 100; for example 100 adds 1.0 to
        /// the multiplier.
        /// </summary>
        public EffectivenessModifierOnTargetSystemFlagEffectNode()
            : base(0, -100f, 100f, ModifierType.PercentageModifier)
        {
            // Added as a fixed child labelled "Assigning House".
            AddFixedChild(this.AssigningHouseLink = new Link<House>("Assigning House", false));
        }

        protected override EffectivenessModifierOnTargetSystemFlagEffect.EffectConfig GetConfig(string reasonDescriptionScript, float amount)
        {
            // The node's text key becomes the config name.
            return new EffectivenessModifierOnTargetSystemFlagEffect.EffectConfig(this.TextKey, reasonDescriptionScript, amount);
        }

        public override IFlagEffect Get(StarSystem targetSystem)
        {
            // The linked house is read each time an effect is created, so its current value is
            // bound into the new instance.
            return EffectivenessModifierOnTargetSystemFlagEffect.Get(Game, this.TextKey, targetSystem, this.AssigningHouseLink.Get());
        }
    }
}
