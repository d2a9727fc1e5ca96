/*
 * Defines a star-system flag effect that grants a percentage bonus to defending fleet strength,
 * together with its config and a FleetStrengthModifier that carries the bonus. Effect instances
 * come from a pool and are set up through InitializeSimpleFlagEffect, either from a config object
 * or from a config name. GetFleetStrengthModifier copies the game, config and star system into a
 * new modifier. That modifier persists only the config name and star system, and its Initialize
 * restores Game and Config after loading.
 */
using System.Linq;
using log4net;
using Telmetra.StarDynasties.Engine;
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
using Telmetra.StarDynasties.Engine.Simulation.Military.Components;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.Military.Creator
{
  class DefensiveFleetStrengthBonusFlagEffect : SimpleFlagEffect<StarSystem, DefensiveFleetStrengthBonusFlagEffect.EffectConfig>,
                                                IDefensiveFleetStrengthBonusFlagEffect
  {
    /// <summary>
    /// Takes an instance from the pool, creating one through the private constructor when needed,
    /// and initializes it from a ready config object.
    /// </summary>
    public static DefensiveFleetStrengthBonusFlagEffect Get(Game game, EffectConfig config, StarSystem starSystem)
    {
      DefensiveFleetStrengthBonusFlagEffect effect = DisposablePooledObject.Get<DefensiveFleetStrengthBonusFlagEffect>(() => new DefensiveFleetStrengthBonusFlagEffect(), 128);
      effect.InitializeSimpleFlagEffect(game, config, starSystem);
      return effect;
    }

    /// <summary>
    /// Same pooled setup, but the config is named rather than passed; the node in this document
    /// calls this overload with its TextKey.
    /// </summary>
    public static DefensiveFleetStrengthBonusFlagEffect Get(Game game, string configName, StarSystem starSystem)
    {
      DefensiveFleetStrengthBonusFlagEffect effect = DisposablePooledObject.Get<DefensiveFleetStrengthBonusFlagEffect>(() => new DefensiveFleetStrengthBonusFlagEffect(), 128);
      effect.InitializeSimpleFlagEffect(game, configName, starSystem);
      return effect;
    }

    private DefensiveFleetStrengthBonusFlagEffect()
    {
    }

    /// <summary>
    /// Exposes the flag's entity under the interface's name; it is the same object that
    /// GetFleetStrengthModifier hands to the modifier.
    /// </summary>
    public StarSystem StarSystem
    {
      get { return this.Entity; }
    }

    /// <summary>
    /// Each call builds a new, unpooled modifier that captures the current Game and Config
    /// alongside the star system.
    /// </summary>
    public IFleetStrengthModifier GetFleetStrengthModifier()
    {
      return new FleetStrengthModifier(this.Game, this.Config, this.Entity);
    }

    public class EffectConfig : SimpleFlagEffectConfigWithAmount
    {
      public EffectConfig(string configName, string reasonScript, float amount)
        : base(configName, "<av>{Amount}%</av> to Defending Fleet Strength", reasonScript, amount)
      {
      }
    }

    public class FleetStrengthModifier : IFleetStrengthModifier, ITextAppendable,
                                         IPersistable,
                                         IInitializable,
                                         IDynamicFleetStrengthModifier
    {
      /// <summary>
      /// Only the config name and star system are persisted; Game and Config are left unsaved and
      /// rebuilt in Initialize.
      /// </summary>
      [PersistableField] private string ConfigName;
      [PersistableField] private StarSystem StarSystem;
      private Game Game;
      private EffectConfig Config;


      public float Bonus
      {
        // Amount is stored as a percentage: an Amount of 15 gives 15 / 100 = 0.15, a float
        // division because Amount is a float.
        get { return this.Config.Amount / 100; }
      }

      public LazyText Description
      {
        get
        {
          var text = LazyText.Get("Defending Fleet Strength (");
          this.Game.ParsingManager.AppendParsedText(this.Config.ReasonScript, "StarSystem", this.StarSystem, text);
          text.Append(")");
          return text;
        }
      }

      /// <summary>
      /// Unlike Description, this prefixes the signed percentage, so Bonus 0.15 is shown as 15
      /// before the label, followed by the reason script parsed with the star system bound as
      /// "StarSystem".
      /// </summary>
      public void AppendTo(LazyText text, TextContext context)
      {
        text.AppendColorCodedSigned(this.Bonus*100).Append(" Defending Fleet Strength (");
        this.Game.ParsingManager.AppendParsedText(this.Config.ReasonScript, "StarSystem", this.StarSystem, text);
        text.Append(")");
      }

      [Construction]
      public FleetStrengthModifier(Game game, EffectConfig config, StarSystem starSystem)
      {
        this.Game = game;
        this.Config = config;
        this.StarSystem = starSystem;

        this.ConfigName = config.ConfigName;
      }

      /// <summary>
      /// Runs after loading, when only ConfigName and StarSystem were restored; the "as" cast
      /// leaves Config null if the stored config under that name is not an EffectConfig.
      /// </summary>
      public void Initialize(Game game)
      {
        this.Game = game;
        this.Config = Parameters.GetConfig(this.ConfigName) as EffectConfig;
      }
    }
  }
}
