/*
 * Defines a star-system flag effect marking greater casualties in battle. It carries no amount:
 * its config holds only a reason script, plus a fixed name and a fixed description shared by every
 * such config.
 */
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
  class GreaterCasualtiesFlagEffect : SimpleFlagEffect<StarSystem, GreaterCasualtiesFlagEffect.GreaterCasualtiesConfig>
  {
    /// <summary>
    /// Pooled like the other flag effects in this folder, but it can only be set up from a config
    /// object, not by name.
    /// </summary>
    public static GreaterCasualtiesFlagEffect Get(Game game, GreaterCasualtiesConfig config, StarSystem starSystem)
    {
      GreaterCasualtiesFlagEffect effect =
        DisposablePooledObject.Get<GreaterCasualtiesFlagEffect>(() => new GreaterCasualtiesFlagEffect(), 128);
      effect.InitializeSimpleFlagEffect(game, config, starSystem);
      return effect;
    }

    public GreaterCasualtiesFlagEffect()
    {
    }

    public class GreaterCasualtiesConfig : SimpleFlagEffectConfig
    {
      /// <summary>
      /// The config name and description are hard-coded, so two GreaterCasualtiesConfig instances
      /// differ only in their reason script.
      /// </summary>
      public GreaterCasualtiesConfig(string reasonScript)
        : base(
          "Military.GreaterCasualtiesFlagEffectConfig", "<nv>Greater casualties in battle</nv>", reasonScript)
      {
      }
    }
  }
}
