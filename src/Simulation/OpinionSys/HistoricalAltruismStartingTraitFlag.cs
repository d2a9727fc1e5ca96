using Telmetra.StarDynasties.Engine.Configuration;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Simulation.Flags;
using Telmetra.StarDynasties.Engine.Simulation.OpinionSys.FlagEffects;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.UI;

namespace Telmetra.StarDynasties.Engine.Simulation.OpinionSys
{
  /// <summary>
  /// The one flag needed for the Historical Altruism Starting Trait
  /// </summary>
  internal class HistoricalAltruismStartingTraitFlag : HouseFlagBase, IAutomaticallyInitializedType
  {
    /// <summary>
    /// The fixed config.
    /// </summary>
    private static readonly EntityFlagBase.Config FixedFlagConfig;

    /// <summary>
    /// The flag effect config.
    /// </summary>
    private static readonly OpinionFlagEffectConfig EffectConfig;

    /// <summary>
    /// Initializes static members of the <see cref="HistoricalAltruismStartingTraitFlag"/> class.
    /// </summary>
    static HistoricalAltruismStartingTraitFlag()
    {
      // The flag config is built once per type in the static constructor and shared by every
      // pooled instance.
      FixedFlagConfig = new EntityFlagBase.Config(
        "Opinion.HistoricalAltruism.StartingFlag",
        null,
        null,
        "Opinion.HistoricalAltruism.Description",
        Parameters.GetString("HistoricalAltruismStartingTraitFlag.Title"),
        new SimpleImageRef("traitkind", ColorLibrary.Cyan),
        2000);

      // The 0.1 amount is a fraction, so it reads as 10 when a description multiplies it by 100.
      EffectConfig = new OpinionFlagEffectConfig(
        0.1f,
        Parameters.GetString("HistoricalAltruismStartingTraitFlag.Title"));

      // This registers the effect config under the name that Get passes to
      // HeadGeneralOpinionFlagEffect.Get, so that name and this key must match.
      Parameters.Add("HistoricalAltruismBonus", EffectConfig);
    }

    /// <summary>
    /// Gets the flag for the given game and house.
    /// </summary>
    /// <param name="game">The game in which the flag resides.</param>
    /// <param name="house">The house.</param>
    /// <returns>The flag.</returns>
    public static HistoricalAltruismStartingTraitFlag Get(Game game, House house)
    {
      // The instance comes from a pool and may be reused. It must therefore be fully initialised
      // on every Get, not only on construction.
      HistoricalAltruismStartingTraitFlag flag = DisposablePooledObject.Get<HistoricalAltruismStartingTraitFlag>(() =>
      {
        return new HistoricalAltruismStartingTraitFlag();
      });

      flag.InitializeEffectivenessFlag(game, house);
      // The opinion bonus goes to whoever is the house's current head when the bonus is checked,
      // not to a fixed character.
      flag.AddFlagEffect(HeadGeneralOpinionFlagEffect.Get(game, "HistoricalAltruismBonus", house));

      return flag;
    }

    /// <summary>
    /// Gets the flag config
    /// </summary>
    protected override EntityFlagBase.Config FlagConfig
    {
      get
      {
        return FixedFlagConfig;
      }
    }

    /// <summary>
    ///  Initializes a new instance of the <see cref="HistoricalAltruismStartingTraitFlag"/> class.
    /// </summary>
    private HistoricalAltruismStartingTraitFlag()
    {
    }
  }
}
