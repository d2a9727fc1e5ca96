/*
 * Editor node for the house bonus to wealth generated in ruled systems. It declares a percentage
 * modifier, builds the config under its TextKey and returns pooled instances for a given house.
 */
using Telmetra.StarDynasties.Engine.Creator;
using Telmetra.StarDynasties.Engine.Simulation.Flags;
using Telmetra.StarDynasties.Engine.Simulation.Flags.Creator;

namespace Telmetra.StarDynasties.Engine.Simulation.EconomySys.Creator
{
    internal class WealthGeneratedInRuledSystemFlagEffectNode : SimpleFlagEffectWithAmountNode<House, WealthGeneratedInRuledSystemFlagEffect, WealthGeneratedInRuledSystemFlagEffect.EffectConfig>
    {
        /// <summary>
        /// Percentage type, consistent with GetPercentageModifier dividing the amount by 100.
        /// </summary>
        public WealthGeneratedInRuledSystemFlagEffectNode()
            : base(ModifierType.PercentageModifier)
        {
        }

        protected override WealthGeneratedInRuledSystemFlagEffect.EffectConfig GetConfig(string reasonDescriptionScript, float amount)
        {
            return new WealthGeneratedInRuledSystemFlagEffect.EffectConfig(TextKey, reasonDescriptionScript, amount);
        }

        public override IFlagEffect Get(House house)
        {
            // Uses the name-based Get, matching the config created in GetConfig through the shared
            // TextKey.
            return WealthGeneratedInRuledSystemFlagEffect.Get(Game, TextKey, house);
        }
    }
}
