/*
 * Defines a house flag effect that grants a percentage fleet strength bonus when the house leads,
 * with its config and a FleetStrengthModifier that carries the bonus. Effect instances come from a
 * pool and are initialized only by config name. GetFleetStrengthModifier prepares the config and
 * then builds a new modifier from the game, config and house. The modifier persists the config
 * name and house, and its Initialize rebuilds Game and Config after loading.
 */
using log4net;
using Telmetra.StarDynasties.Engine.Diagnostics;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Simulation;
using Telmetra.StarDynasties.Engine.Simulation.Military;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Creator;
using Telmetra.StarDynasties.Engine.Creator.Editor;
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.Creator.Story.Effects;
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;
using Telmetra.StarDynasties.Engine.Simulation.Flags;
using Telmetra.StarDynasties.Engine.Simulation.Flags.Creator;

namespace Telmetra.StarDynasties.Engine.Simulation.Military.Creator
{
  class FleetStrengthMultiplierFromLeadingHouseFlagEffect : SimpleFlagEffect<House, FleetStrengthMultiplierFromLeadingHouseFlagEffect.EffectConfig>

  {

    /// <summary>
    /// Internal, unlike the other configs in this folder; its description template carries an
    /// {Amount} placeholder for the percentage.
    /// </summary>
    internal class EffectConfig : SimpleFlagEffectConfigWithAmount
    {

      public EffectConfig(string configName, string reasonScript, float amount)
        : base(configName, "<av>{Amount}%</av> Fleet Strength When Leading", reasonScript,  amount)
      {
      }
    }

    public class FleetStrengthModifier : IFleetStrengthModifier, ITextAppendable,
                                         IPersistable,
                                         IInitializable,
                                         IDynamicFleetStrengthModifier
    {
      /// <summary>
      /// Only these two fields are persisted; Game and Config are restored by Initialize from
      /// ConfigName.
      /// </summary>
      [PersistableField] private string ConfigName;
      [PersistableField] private House House;
      private Game Game;
      private EffectConfig Config;

      public float Bonus
      {
        // Amount is a percentage: an Amount of 10 gives 10 / 100 = 0.1.
        get { return this.Config.Amount / 100; }
      }

      public LazyText Description
      {
        get
        {
          // No label is added, unlike the other fleet strength modifiers: the text is only the
          // parsed reason script, with the house bound as "House".
          var text = LazyText.Get();
          this.Game.ParsingManager.AppendParsedText(this.Config.ReasonScript, "House", this.House, text);
          return text;
        }
      }

      public void AppendTo(LazyText text, TextContext context)
      {
        // The signed percentage (Bonus * 100, so 10 for an Amount of 10) is followed directly by
        // the parsed reason, with no label or separator text in between.
        text.AppendColorCodedSigned(this.Bonus*100);
        this.Game.ParsingManager.AppendParsedText(this.Config.ReasonScript, "House", this.House, text);
      }

      [Construction]
      public FleetStrengthModifier(Game game, EffectConfig config, House house)
      {
        this.Game = game;
        this.Config = config;
        this.House = house;

        this.ConfigName = config.ConfigName;
      }

      public void Initialize(Game game)
      {
        this.Game = game;
        this.Config = Parameters.GetConfig(this.ConfigName) as EffectConfig;
      }
    }

    public static FleetStrengthMultiplierFromLeadingHouseFlagEffect Get(Game game, string configName, House house)
    {
      FleetStrengthMultiplierFromLeadingHouseFlagEffect effect =
        DisposablePooledObject.Get<FleetStrengthMultiplierFromLeadingHouseFlagEffect>(() => new FleetStrengthMultiplierFromLeadingHouseFlagEffect(), 128);
      effect.InitializeFleetStrengthMultiplierFromHouseFlagEffect(game, configName, house);
      return effect;
    }

    protected FleetStrengthMultiplierFromLeadingHouseFlagEffect()
    {
    }

    /// <summary>
    /// Thin wrapper over InitializeSimpleFlagEffect, called by Get after an instance is taken from
    /// the pool.
    /// </summary>
    protected void InitializeFleetStrengthMultiplierFromHouseFlagEffect(Game game, string configName, House house)
    {
      this.InitializeSimpleFlagEffect(game, configName, house);
    }

    public IFleetStrengthModifier GetFleetStrengthModifier()
    {
      // PrepConfig runs before this.Config is read, so whatever it prepares is in place before the
      // config is copied into the modifier.
      this.PrepConfig();

      return new FleetStrengthModifier(this.Game, this.Config, this.Entity);
    }
  }
}
