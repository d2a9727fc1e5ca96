/*
 * Defines a star-system flag effect that grants a percentage bonus to non-ruling fleet strength,
 * with its config and a FleetStrengthModifier that carries the bonus. Effect instances are pooled
 * and can only be set up from a config object. GetFleetStrengthModifier copies the game, config
 * and star system into a new modifier. The modifier persists the config name and star system, and
 * restores Game and Config in Initialize.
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
  class NobleFleetStrengthBonusFlagEffect : SimpleFlagEffect<StarSystem, NobleFleetStrengthBonusFlagEffect.EffectConfig>
  {

    /// <summary>
    /// Takes an instance from the pool, creating one through the private constructor when needed,
    /// and initializes it from the given config.
    /// </summary>
    public static NobleFleetStrengthBonusFlagEffect Get(Game game, EffectConfig config, StarSystem starSystem)
    {
      NobleFleetStrengthBonusFlagEffect effect = DisposablePooledObject.Get<NobleFleetStrengthBonusFlagEffect>(() => new NobleFleetStrengthBonusFlagEffect(), 128);
      effect.InitializeSimpleFlagEffect(game, config, starSystem);
      return effect;
    }

    private NobleFleetStrengthBonusFlagEffect()
    {
    }

    /// <summary>
    /// Returns a new modifier on each call; it holds the effect's Game, Config and star system at
    /// that moment.
    /// </summary>
    public IFleetStrengthModifier GetFleetStrengthModifier()
    {
      return new FleetStrengthModifier(this.Game, this.Config, this.Entity);
    }

    public class EffectConfig : SimpleFlagEffectConfigWithAmount
    {
      /// <summary>
      /// The config name is fixed, so modifiers built from this config persist that same name, and
      /// Initialize resolves whichever config is stored under it.
      /// </summary>
      public EffectConfig(string reasonScript, float amount)
        : base("Military.NobleFleetStrengthBonusConfig", "<av>{Amount}%</av> to Non-Ruling Fleet Strength", reasonScript, amount)
      {
      }
    }

    public class FleetStrengthModifier : IFleetStrengthModifier, ITextAppendable,
                                         IPersistable,
                                         IInitializable,
                                         IDynamicFleetStrengthModifier
    {
      /// <summary>
      /// Only these two fields are saved; Game and Config are restored by Initialize.
      /// </summary>
      [PersistableField] private string ConfigName;
      [PersistableField] private StarSystem StarSystem;
      private Game Game;
      private EffectConfig Config;

      public float Bonus
      {
        // Amount is a percentage: 25 gives 0.25.
        get { return this.Config.Amount / 100; }
      }

      public LazyText Description
      {
        get
        {
          // Labelled as a defending non-ruling bonus, with the reason script parsed with the star
          // system bound as "StarSystem".
          var text = LazyText.Get("Defending Non-Ruling Fleet Strength (");
          this.Game.ParsingManager.AppendParsedText(this.Config.ReasonScript, "StarSystem", this.StarSystem, text);
          text.Append(")");
          return text;
        }
      }

      public void AppendTo(LazyText text, TextContext context)
      {
        text.AppendColorCodedSigned(this.Bonus * 100).Append(" Defending Non-Ruling Fleet Strength (");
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
      /// Restores the unsaved references after loading; the "as" cast leaves Config null if the
      /// named config is not this EffectConfig.
      /// </summary>
      public void Initialize(Game game)
      {
        this.Game = game;
        this.Config = Parameters.GetConfig(this.ConfigName) as EffectConfig;
      }
    }
  }
}
