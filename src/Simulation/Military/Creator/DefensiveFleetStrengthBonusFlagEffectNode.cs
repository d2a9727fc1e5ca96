/*
 * Story-editor node that creates DefensiveFleetStrengthBonusFlagEffect flags on star systems,
 * builds their amount-based config, and hands out effects by config name.
 */
using Telmetra.StarDynasties.Engine.Simulation;
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Simulation.Flags;
using Telmetra.StarDynasties.Engine.Simulation.Flags.Creator;

namespace Telmetra.StarDynasties.Engine.Simulation.Military.Creator
{
  class DefensiveFleetStrengthBonusFlagEffectNode :
    SimpleFlagEffectWithAmountNode
      <StarSystem, DefensiveFleetStrengthBonusFlagEffect, DefensiveFleetStrengthBonusFlagEffect.EffectConfig>
  {
    public DefensiveFleetStrengthBonusFlagEffectNode()
      : base(ModifierType.PercentageModifier)
    {
    }

    /// <summary>
    /// The node's TextKey is the config name both here and in Get, so an effect created later names
    /// the same config this node built.
    /// </summary>
    protected override DefensiveFleetStrengthBonusFlagEffect.EffectConfig
      GetConfig(string reasonDescriptionScript, float amount)
    {
      return new DefensiveFleetStrengthBonusFlagEffect.EffectConfig(this.TextKey, reasonDescriptionScript, amount);
    }

    public override IFlagEffect Get(StarSystem starSystem)
    {
      return DefensiveFleetStrengthBonusFlagEffect.Get(this.Game, this.TextKey, starSystem);
    }
  }
}
