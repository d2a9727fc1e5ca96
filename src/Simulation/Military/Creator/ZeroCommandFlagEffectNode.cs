/*
 * Story-editor node that defines ZeroCommandFlagEffect flags on characters. It registers a config
 * holding the reason script when loaded and hands out pooled effects that name that config by
 * TextKey.
 */
using Telmetra.StarDynasties.Engine.Simulation;
using Telmetra.StarDynasties.Engine.Creator;
using Telmetra.StarDynasties.Engine.Creator.Editor;
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Simulation.Flags;
using Telmetra.StarDynasties.Engine.Simulation.Flags.Creator;
using Telmetra.StarDynasties.Engine.Simulation.Military.Components;

namespace Telmetra.StarDynasties.Engine.Simulation.Military.Creator
{
  class ZeroCommandFlagEffectNode : FlagEffectNode<Character>
  {
    StoryStringNode ReasonDescriptionScript;

    public ZeroCommandFlagEffectNode()
      : base(null, null)
    {
      this.Serialization.TextKeyName = "ZeroCommandFlagEffect";
      this.AddFixedChild(this.ReasonDescriptionScript = new StoryStringNode(StringPropertySize.Small, false, null, "Reason"));
      // The reason is serialized as a text attribute of the node.
      this.ReasonDescriptionScript.Serialization.Mode = SerializationMode.TextAttribute;
    }

    protected override void OnLoad(CreatorPack creatorPack)
    {
      base.OnLoad(creatorPack);
      // Registers the reason under the node's TextKey after the base load; Get passes the same key
      // to the effect as its config name.
      creatorPack.SetConfig(this.TextKey, new ZeroCommandFlagEffect.EffectConfig(this.ReasonDescriptionScript.GetValue()));
    }

    public override IFlagEffect Get(Character character)
    {
      // A null character yields no effect rather than a pooled instance.
      if (character != null)
        return ZeroCommandFlagEffect.Get(this.Game, character, this.TextKey);
      return null;
    }
  }
}
