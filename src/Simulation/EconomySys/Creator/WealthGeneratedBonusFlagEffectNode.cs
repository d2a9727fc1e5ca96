/*
 * Editor node for a percentage bonus to wealth generated in a star system. It builds the
 * WealthGeneratedBonusFlagEffect config under its TextKey and gets instances for a given system
 * from that type's Get.
 */
using Telmetra.StarDynasties.Engine.Creator;
using Telmetra.StarDynasties.Engine.Simulation.Flags;
using Telmetra.StarDynasties.Engine.Simulation.Flags.Creator;

namespace Telmetra.StarDynasties.Engine.Simulation.EconomySys.Creator
{
    internal class WealthGeneratedBonusFlagEffectNode : SimpleFlagEffectWithAmountNode<StarSystem, WealthGeneratedBonusFlagEffect, WealthGeneratedBonusFlagEffect.EffectConfig>
    {
        /// <summary>
        /// Declared as a percentage modifier, as are the other house and system wealth nodes here.
        /// </summary>
        public WealthGeneratedBonusFlagEffectNode()
            : base(ModifierType.PercentageModifier)
        {
        }

        protected override WealthGeneratedBonusFlagEffect.EffectConfig GetConfig(string reasonDescriptionScript, float amount)
        {
            return new WealthGeneratedBonusFlagEffect.EffectConfig(TextKey, reasonDescriptionScript, amount);
        }

        public override IFlagEffect Get(StarSystem starSystem)
        {
            // Passes Game, the node's TextKey and the target system to the effect's static Get.
            return WealthGeneratedBonusFlagEffect.Get(Game, TextKey, starSystem);
        }
    }
}
