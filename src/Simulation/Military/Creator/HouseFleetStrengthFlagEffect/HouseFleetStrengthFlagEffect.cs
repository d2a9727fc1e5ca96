/*
 * Defines a house flag effect that grants a percentage bonus to fleet strength, with its config
 * and a FleetStrengthModifier that carries the bonus. Effect instances are pooled and initialized
 * from either a config object or a config name. GetFleetStrengthModifier copies the game, config
 * and house into a new modifier. The modifier persists only the config name and house, and
 * restores Game and Config in Initialize after loading.
 */
using System.Linq;
using log4net;
using Telmetra.StarDynasties.Engine;
using Telmetra.StarDynasties.Engine.Diagnostics;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Simulation.Flags;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Simulation;
using Telmetra.StarDynasties.Engine.Simulation.Military;
using Telmetra.StarDynasties.Engine.Creator;
using Telmetra.StarDynasties.Engine.Creator.Editor;
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.Creator.Story.Effects;
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;
using Telmetra.StarDynasties.Engine.Simulation.Flags.Creator;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.Military.Creator.HouseFleetStrengthFlagEffect
{
  class HouseFleetStrengthFlagEffect : SimpleFlagEffect<House, HouseFleetStrengthFlagEffect.EffectConfig>,
                                       IHouseFleetStrengthFlagEffect
  {
    /// <summary>
    /// Both Get overloads take an instance from the pool and initialize it; this one uses a config
    /// object, and the next one uses a config name.
    /// </summary>
    public static HouseFleetStrengthFlagEffect Get(Game game, EffectConfig config, House house)
    {
      HouseFleetStrengthFlagEffect effect =
        DisposablePooledObject.Get<HouseFleetStrengthFlagEffect>(() => new HouseFleetStrengthFlagEffect(), 128);
      effect.InitializeSimpleFlagEffect(game, config, house);
      return effect;
    }

    public static HouseFleetStrengthFlagEffect Get(Game game, string configName, House house)
    {
      HouseFleetStrengthFlagEffect effect = DisposablePooledObject.Get<HouseFleetStrengthFlagEffect>(() => new HouseFleetStrengthFlagEffect(), 128);
      effect.InitializeSimpleFlagEffect(game, configName, house);
      return effect;
    }

    private HouseFleetStrengthFlagEffect()
    {
    }

    /// <summary>
    /// Exposes the flag's entity as the house required by IHouseFleetStrengthFlagEffect.
    /// </summary>
    public House House
    {
      get { return this.Entity; }
    }

    /// <summary>
    /// Each call creates a fresh modifier holding the effect's current Game and Config, so later
    /// changes to the effect do not reach an existing modifier's Game reference.
    /// </summary>
    public IFleetStrengthModifier GetFleetStrengthModifier()
    {
      return new FleetStrengthModifier(this.Game, this.Config, this.Entity);
    }

    public class EffectConfig : SimpleFlagEffectConfigWithAmount
    {
      /// <summary>
      /// The caller supplies the config name, such as the node's TextKey; the template's {Amount}
      /// placeholder carries the percentage.
      /// </summary>
      public EffectConfig(string configName, string reasonScript, float amount)
        : base(configName, "<av>{Amount}%</av> to Fleet Strength", reasonScript, amount)
      {
      }
    }

    public class FleetStrengthModifier : IFleetStrengthModifier, ITextAppendable,
                                         IPersistable,
                                         IInitializable,
                                         IDynamicFleetStrengthModifier
    {
      /// <summary>
      /// Only the config name and house survive saving; Game and Config are rebuilt in Initialize.
      /// </summary>
      [PersistableField] private string ConfigName;
      [PersistableField] private House House;
      private Game Game;
      private EffectConfig Config;

      public float Bonus
      {
        // Converts the stored percentage to a fraction: an Amount of -20 gives -0.2.
        get { return this.Config.Amount / 100; }
      }

      public LazyText Description
      {
        get
        {
          LazyText text = LazyText.Get("Fleet Strength (");
          this.Game.ParsingManager.AppendParsedText(this.Config.ReasonScript, "House", this.House, text);
          text.Append(")");
          return text;
        }
      }

      /// <summary>
      /// Shows the signed percentage before the label, so an Amount of -20 appears as -20 ahead of
      /// " Fleet Strength (" and the reason parsed with the house bound as "House".
      /// </summary>
      public void AppendTo(LazyText text, TextContext context)
      {
        text.AppendColorCodedSigned(this.Bonus * 100).Append(" Fleet Strength (");
        this.Game.ParsingManager.AppendParsedText(this.Config.ReasonScript, "House", this.House, text);
        text.Append(")");
      }

      [Construction]
      public FleetStrengthModifier(Game game, EffectConfig config, House house)
      {
        this.Game = game;
        this.Config = config;
        this.House = house;

        this.ConfigName = config.ConfigName;
      }

      /// <summary>
      /// After loading, only ConfigName and House are set; the config is looked up by name, and the
      /// "as" cast yields null if the stored config has another type.
      /// </summary>
      public void Initialize(Game game)
      {
        this.Game = game;
        this.Config = Parameters.GetConfig(this.ConfigName) as EffectConfig;
      }
    }
  }
}
