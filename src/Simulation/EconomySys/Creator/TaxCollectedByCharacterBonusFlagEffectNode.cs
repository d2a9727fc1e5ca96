/*
 * Editor node for the character tax collected bonus. It builds the effect's config and pooled
 * instances under the node's TextKey. Unlike the house tax nodes with a constructor, it passes no
 * modifier type to its base.
 */
using Telmetra.StarDynasties.Engine.Creator;
using Telmetra.StarDynasties.Engine.Simulation.Flags;
using Telmetra.StarDynasties.Engine.Simulation.Flags.Creator;

namespace Telmetra.StarDynasties.Engine.Simulation.EconomySys.Creator
{
    internal class TaxCollectedByCharacterBonusFlagEffectNode : SimpleFlagEffectWithAmountNode<Character, TaxCollectedByCharacterBonusFlagEffect, TaxCollectedByCharacterBonusFlagEffect.EffectConfig>
    {
        protected override TaxCollectedByCharacterBonusFlagEffect.EffectConfig GetConfig(string reasonDescriptionScript, float amount)
        {
            return new TaxCollectedByCharacterBonusFlagEffect.EffectConfig(TextKey, reasonDescriptionScript, amount);
        }

        /// <summary>
        /// Uses the same TextKey that names the config built in GetConfig, which ties each instance
        /// to that config.
        /// </summary>
        public override IFlagEffect Get(Character character)
        {
            return TaxCollectedByCharacterBonusFlagEffect.Get(Game, TextKey, character);
        }
    }
}
