/*
 * Story-editor node that creates HouseFleetStrengthFlagEffect flags on houses, builds their
 * amount-based config, and hands out effects by config name.
 */
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Simulation;
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;
using Telmetra.StarDynasties.Engine.Simulation.Flags;
using Telmetra.StarDynasties.Engine.Simulation.Flags.Creator;
using Telmetra.StarDynasties.Engine.Simulation.Military.Creator.HouseFleetStrengthFlagEffect;

namespace Telmetra.StarDynasties.Engine.Simulation.Military.Creator.HouseFleetStrengthFlagEffect
{
  class HouseFleetStrengthFlagEffectNode :
    SimpleFlagEffectWithAmountNode<House, HouseFleetStrengthFlagEffect, HouseFleetStrengthFlagEffect.EffectConfig>
  {
    /// <summary>
    /// Passes PercentageMultiplier to the amount node base, whereas the defensive star-system node
    /// passes PercentageModifier.
    /// </summary>
    public HouseFleetStrengthFlagEffectNode()
      : base(ModifierType.PercentageMultiplier)
    {
    }

    /// <summary>
    /// TextKey serves as the config name both here and in Get, so the effect names the config this
    /// node built.
    /// </summary>
    protected override HouseFleetStrengthFlagEffect.EffectConfig GetConfig(string reasonDescriptionScript, float amount)
    {
      return new HouseFleetStrengthFlagEffect.EffectConfig(this.TextKey, reasonDescriptionScript, amount);
    }

    public override IFlagEffect Get(House house)
    {
      return HouseFleetStrengthFlagEffect.Get(this.Game, this.TextKey, house);
    }
  }
}
