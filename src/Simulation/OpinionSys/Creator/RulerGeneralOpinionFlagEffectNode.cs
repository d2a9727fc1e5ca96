using Telmetra.StarDynasties.Engine.Creator;
using Telmetra.StarDynasties.Engine.Creator.Editor;
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Simulation.Flags;
using Telmetra.StarDynasties.Engine.Simulation.Flags.Creator;
using Telmetra.StarDynasties.Engine.Simulation.OpinionSys.FlagEffects;

namespace Telmetra.StarDynasties.Engine.Simulation.OpinionSys.Creator
{
  /// <summary>
  /// Options for the ruler general opinion
  /// </summary>
  internal class RulerGeneralOpinionFlagEffectNode : FlagEffectNode<StarSystem>
  {
    /// <summary>
    /// The amount the source character approves of their ruler.
    /// </summary>
    private StoryNumberNode ApprovalAmount;

    /// <summary>
    /// The description of the approval.
    /// </summary>
    private StoryStringNode DescriptionScript;

    /// <summary>
    /// Initializes a new instance of the <see cref="RulerGeneralOpinionFlagEffectNode"/> class.
    /// </summary>
    public RulerGeneralOpinionFlagEffectNode()
      : base(null, null)
    {
      this.Serialization.TextKeyName = "RulerGeneralOpinionFlagEffect";
      // The editor takes whole percentages from -50 to 50. OnLoad divides by 100 to get the
      // fraction the effect uses.
      this.AddFixedChild(this.ApprovalAmount = new StoryNumberNode("Approval", 0, -50, 50));
      this.AddFixedChild(this.DescriptionScript = new StoryStringNode(StringPropertySize.Small, false, null, "Approval Description", "This will be shown as the approval reason in the opinion list.  You have access\r\nto {StarSystem} as context.", null));
      // The script is saved as a text attribute rather than as a child element.
      this.DescriptionScript.Serialization.Mode = SerializationMode.TextAttribute;
    }

    /// <summary>
    /// Called when this node was read from a configuration file.
    /// </summary>
    /// <param name="creatorPack">The creator pack.</param>
    protected override void OnLoad(CreatorPack creatorPack)
    {
      base.OnLoad(creatorPack);

      // The value is divided by 100, so 20 in the editor becomes 0.2. The config is registered
      // under TextKey, which Get passes back as the config name.
      creatorPack.SetConfig(this.TextKey, new OpinionFlagEffectConfig(this.ApprovalAmount.GetValue() / 100, this.DescriptionScript.GetValue()));
    }

    /// <summary>
    /// Gets the flag effect config object.
    /// </summary>
    /// <returns>The config object.</returns>
    public override IFlagEffect Get(StarSystem starSystem)
    {
      // A null system produces no effect rather than throwing.
      return starSystem == null ? null : RulerGeneralOpinionFlagEffect.Get(this.Game, this.TextKey, starSystem);
    }
  }
}
