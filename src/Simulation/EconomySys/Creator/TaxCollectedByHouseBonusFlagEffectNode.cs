/*
 * Editor node for the house tax collected bonus. It marks the amount as a percentage modifier,
 * builds the config from the node's TextKey, and produces pooled effect instances for a house.
 */
using Telmetra.StarDynasties.Engine.Creator;
using Telmetra.StarDynasties.Engine.Simulation.Flags;
using Telmetra.StarDynasties.Engine.Simulation.Flags.Creator;

namespace Telmetra.StarDynasties.Engine.Simulation.EconomySys.Creator
{
    internal class TaxCollectedByHouseBonusFlagEffectNode : SimpleFlagEffectWithAmountNode<House, TaxCollectedByHouseBonusFlagEffect, TaxCollectedByHouseBonusFlagEffect.EffectConfig>
    {
        /// <summary>
        /// Percentage type, matching the percent shown in the effect's template.
        /// </summary>
        public TaxCollectedByHouseBonusFlagEffectNode()
            : base(ModifierType.PercentageModifier)
        {
        }

        protected override TaxCollectedByHouseBonusFlagEffect.EffectConfig GetConfig(string reasonDescriptionScript, float amount)
        {
            return new TaxCollectedByHouseBonusFlagEffect.EffectConfig(TextKey, reasonDescriptionScript, amount);
        }

        public override IFlagEffect Get(House house)
        {
            // Looks up the config built in GetConfig by the shared TextKey.
            return TaxCollectedByHouseBonusFlagEffect.Get(Game, TextKey, house);
        }
    }
}
