/*
 * Editor node for the house tax paid modifier. It declares a percentage modifier, builds the
 * config under its TextKey and hands out pooled instances for a given house.
 */
using Telmetra.StarDynasties.Engine.Creator;
using Telmetra.StarDynasties.Engine.Simulation.Flags;
using Telmetra.StarDynasties.Engine.Simulation.Flags.Creator;

namespace Telmetra.StarDynasties.Engine.Simulation.EconomySys.Creator
{
    internal class TaxPaidByHouseBonusFlagEffectNode : SimpleFlagEffectWithAmountNode<House, TaxPaidByHouseBonusFlagEffect, TaxPaidByHouseBonusFlagEffect.EffectConfig>
    {
        /// <summary>
        /// Percentage type, matching the percent in the Tax Paid template.
        /// </summary>
        public TaxPaidByHouseBonusFlagEffectNode()
            : base(ModifierType.PercentageModifier)
        {
        }

        protected override TaxPaidByHouseBonusFlagEffect.EffectConfig GetConfig(string reasonDescriptionScript, float amount)
        {
            return new TaxPaidByHouseBonusFlagEffect.EffectConfig(TextKey, reasonDescriptionScript, amount);
        }

        public override IFlagEffect Get(House house)
        {
            // The shared TextKey links each instance to the config from GetConfig.
            return TaxPaidByHouseBonusFlagEffect.Get(Game, TextKey, house);
        }
    }
}
