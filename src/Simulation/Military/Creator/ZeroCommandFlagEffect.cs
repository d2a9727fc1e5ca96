/*
 * Flag effect that reduces a character's command to zero. It is pooled and implements IFlagEffect
 * directly instead of deriving from SimpleFlagEffect. Get sets the character and config name, and
 * then Initialize resolves Config from that name. Added and Removed register and unregister the
 * effect with the character's CharacterMilitary component. OnRelease drops the references when the
 * instance goes back to the pool.
 */
using System.Linq;
using log4net;
using Telmetra.StarDynasties.Engine;
using Telmetra.StarDynasties.Engine.Diagnostics;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Simulation;
using Telmetra.StarDynasties.Engine.Simulation.Flags;
using Telmetra.StarDynasties.Engine.Simulation.Military;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Creator;
using Telmetra.StarDynasties.Engine.Creator.Editor;
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Simulation.Flags.Creator;
using Telmetra.StarDynasties.Engine.Simulation.Military.Components;

namespace Telmetra.StarDynasties.Engine.Simulation.Military.Creator
{
  class ZeroCommandFlagEffect : DisposablePooledObject, IFlagEffect, IInitializable
  {
    /// <summary>
    /// Only the config name and character are persisted; Game and Config are rebuilt through
    /// IInitializable.Initialize.
    /// </summary>
    [PersistableField] private string ConfigName;
    [PersistableField] private Character Character;
    private Game Game;
    private EffectConfig Config;

    /// <summary>
    /// ConfigName must be set before Initialize runs, since Initialize resolves Config from it; the
    /// call goes through the interface because Initialize is implemented explicitly.
    /// </summary>
    public static ZeroCommandFlagEffect Get(Game game, Character character, string configName)
    {
      ZeroCommandFlagEffect effect =
        DisposablePooledObject.Get<ZeroCommandFlagEffect>(() => new ZeroCommandFlagEffect(), 128);
      effect.Character = character;
      effect.ConfigName = configName;
      ((IInitializable)effect).Initialize(game);
      return effect;
    }

    private ZeroCommandFlagEffect()
    {
    }

    void IInitializable.Initialize(Game game)
    {
      this.Game = game;
      this.Config = Parameters.GetConfig(this.ConfigName) as EffectConfig;
    }

    /// <summary>
    /// Drops references so a pooled instance keeps no game, character or config alive; ConfigName
    /// is left as it is and overwritten by the next Get.
    /// </summary>
    protected override void OnRelease()
    {
      this.Game = null;
      this.Character = null;
      this.Config = null;
    }

    /// <summary>
    /// Registers with the character's CharacterMilitary component; a character without that
    /// component is skipped, and Removed mirrors this.
    /// </summary>
    public void Added()
    {
      var characterMilitary = this.Character.Get<CharacterMilitary>();
      if (characterMilitary != null)
      {
        characterMilitary.TrackZeroCommandFlagEffect(this);
      }
    }

    public void Removed()
    {
      var characterMilitary = this.Character.Get<CharacterMilitary>();
      if (characterMilitary != null)
      {
        characterMilitary.RemoveZeroCommandFlagEffect(this);
      }
    }

    public LazyText GetDescription()
    {
      // The fixed prefix is followed by the reason script parsed with the character bound as
      // "Character".
      var text = LazyText.Get("Command reduced to <v>0</v>: ");
      text.Append(this.Game.ParsingManager.AppendParsedText(this.Config.ReasonScript, "Character", this.Character));
      return text;
    }


    public class EffectConfig
    {
      public readonly string ReasonScript;

      public EffectConfig(string reasonScript)
      {
        this.ReasonScript = reasonScript;
      }
    }
  }
}
