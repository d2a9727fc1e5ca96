/*
 * Editor node for the tax received bonus on a house. It builds the config and the pooled instances
 * from its TextKey, and passes no modifier type to its base.
 */
using Telmetra.StarDynasties.Engine.Creator;
using Telmetra.StarDynasties.Engine.Simulation.Flags;
using Telmetra.StarDynasties.Engine.Simulation.Flags.Creator;

namespace Telmetra.StarDynasties.Engine.Simulation.EconomySys.Creator
{
    internal class TaxCollectedFromHouseBonusFlagEffectNode : SimpleFlagEffectWithAmountNode<House, TaxCollectedFromHouseBonusFlagEffect, TaxCollectedFromHouseBonusFlagEffect.EffectConfig>
    {
        protected override TaxCollectedFromHouseBonusFlagEffect.EffectConfig GetConfig(string reasonDescriptionScript, float amount)
        {
            return new TaxCollectedFromHouseBonusFlagEffect.EffectConfig(TextKey, reasonDescriptionScript, amount);
        }

        /// <summary>
        /// Uses the name-based Get, not the overload that takes a config object.
        /// </summary>
        public override IFlagEffect Get(House house)
        {
            return TaxCollectedFromHouseBonusFlagEffect.Get(Game, TextKey, house);
        }
    }
}
