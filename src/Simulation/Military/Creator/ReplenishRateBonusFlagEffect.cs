/*
 * Defines a star-system flag effect that raises the military replenish rate by a percentage.
 * Unlike the fleet strength effects, it exposes Bonus on the effect itself instead of building a
 * modifier. Its config can take a fixed default name or a name supplied by the caller.
 */
using log4net;
using Telmetra.StarDynasties.Engine;
using Telmetra.StarDynasties.Engine.Diagnostics;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Simulation;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Simulation.Flags;
using Telmetra.StarDynasties.Engine.Simulation.Flags.Creator;

namespace Telmetra.StarDynasties.Engine.Simulation.Military.Creator
{
  class ReplenishRateBonusFlagEffect : SimpleFlagEffect<StarSystem, ReplenishRateBonusFlagEffect.EffectConfig>,
                                       IReplenishRateBonusFlagEffect
  {

    /// <summary>
    /// Two pooled Get overloads are provided, one taking a config object and one taking a config
    /// name.
    /// </summary>
    public static ReplenishRateBonusFlagEffect Get(Game game, EffectConfig config, StarSystem starSystem)
    {
      ReplenishRateBonusFlagEffect effect = DisposablePooledObject.Get<ReplenishRateBonusFlagEffect>(() => new ReplenishRateBonusFlagEffect(), 128);
      effect.InitializeSimpleFlagEffect(game, config, starSystem);
      return effect;
    }

    public static ReplenishRateBonusFlagEffect Get(Game game, string configName, StarSystem starSystem)
    {
      ReplenishRateBonusFlagEffect effect = DisposablePooledObject.Get<ReplenishRateBonusFlagEffect>(() => new ReplenishRateBonusFlagEffect(), 128);
      effect.InitializeSimpleFlagEffect(game, configName, starSystem);
      return effect;
    }


    public float Bonus
    {
      // Reads the percentage from the config: an Amount of 20 gives 0.2.
      get { return this.Config.Amount / 100; }
    }

    private ReplenishRateBonusFlagEffect()
    {
    }

    public class EffectConfig : SimpleFlagEffectConfigWithAmount
    {
      /// <summary>
      /// Chains to the other constructor with the fixed default config name.
      /// </summary>
      public EffectConfig(string reasonScript, float amount)
        : this("Military.ReplenishRateBonusEffectConfig", reasonScript, amount)
      {
      }

      public EffectConfig(string configName, string reasonScript, float amount)
        : base(configName, "<av>{Amount}%</av> Military Replenish Rate", reasonScript, amount)
      {
      }
    }
  }
}
