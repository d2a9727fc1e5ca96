/*
 * Pooled flag effect on a house, set up from either a config name or a config object; its amount
 * is described as a percentage of tax collected. Both Get overloads take an instance from the pool
 * instead of constructing one, then initialize it for the given game and house. The protected
 * constructor serves only the pool's factory lambda.
 */
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Simulation.Flags;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.EconomySys.Creator {
  internal class HouseGrossIncomeMultiplierFlagEffect : SimpleFlagEffect<House,HouseGrossIncomeMultiplierFlagEffect.EffectConfig> {
    public static HouseGrossIncomeMultiplierFlagEffect Get(Game game, string configName, House house) {
      var flagEffect = DisposablePooledObject.Get<HouseGrossIncomeMultiplierFlagEffect>(() => new HouseGrossIncomeMultiplierFlagEffect());
      flagEffect.InitializeSimpleFlagEffect(game, configName, house);
      return flagEffect;
    }

    public static HouseGrossIncomeMultiplierFlagEffect Get(Game game, EffectConfig config, House house) {
      var flagEffect = DisposablePooledObject.Get<HouseGrossIncomeMultiplierFlagEffect>(() => new HouseGrossIncomeMultiplierFlagEffect());
      flagEffect.InitializeSimpleFlagEffect(game, config, house);
      return flagEffect;
    }

    // No public parameterless constructor (eliminates accidental use of no-arg constructor)
    // serialization-friendly/private constructors
    protected HouseGrossIncomeMultiplierFlagEffect() {}

    /// <summary>
    /// Calls PrepConfig before reading Config.Amount, then returns the reason text for that amount.
    /// </summary>
    public virtual IPersistableTextAppendable GetReportRow() {
      PrepConfig();
      return GetReasonAmount(Config.Amount, false);
    }

    /// <summary>
    /// Sets the description template, so every config reads as its amount followed by "% Tax
    /// Collected". Only the name, reason and amount vary between configs.
    /// </summary>
    public class EffectConfig : SimpleFlagEffectConfigWithAmount {
      public EffectConfig(string configName, string reasonScript, float amount)
        : base(configName, "<av>{Amount}%</av> Tax Collected", reasonScript, amount) {}
    }
  }
}
