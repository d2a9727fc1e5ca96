using Telmetra.StarDynasties.Engine.Creator;
using Telmetra.StarDynasties.Engine.Creator.Editor;
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Simulation.Flags;
using Telmetra.StarDynasties.Engine.Simulation.Installations.Creator;
using Telmetra.StarDynasties.Engine.Simulation.OpinionSys.FlagEffects;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.UI;

namespace Telmetra.StarDynasties.Engine.Simulation.OpinionSys.Creator
{
  /// <summary>
  /// Options for the ruler general installation opinion
  /// </summary>
  internal class RulerGeneralOpinionInstallationFlagEfectNode : InstallationFlagEffectNode
  {
    /// <summary>
    /// The static icon.
    /// </summary>
    private static readonly SimpleImageRef StaticIcon = new SimpleImageRef("toptrianglemarker", ColorLibrary.Positive);

    /// <summary>
    /// The amount the source character approves of their ruler.
    /// </summary>
    private StoryNumberNode ApprovalAmount;

    /// <summary>
    /// Initializes a new instance of the <see cref="RulerGeneralOpinionInstallationFlagEfectNode"/> class.
    /// </summary>
    public RulerGeneralOpinionInstallationFlagEfectNode()
      : base(null, null, false, RangeApplication.AlliesOnly)
    {
      this.Icon = StaticIcon;
      // The editor range is -50 to 50 percent, the same as the other opinion nodes.
      this.AddFixedChild(this.ApprovalAmount = new StoryNumberNode("Approval", 0, -50, 50));
    }

    /// <summary>
    /// Called when this node was read from a configuration file.
    /// </summary>
    /// <param name="creatorPack">The creator pack.</param>
    protected override void OnLoad(CreatorPack creatorPack)
    {
      base.OnLoad(creatorPack);

      // The installation effect has no description script. Its approval reason is a localized
      // prefix followed by the installation name. The value is divided by 100, so 30 becomes 0.3.
      creatorPack.SetConfig(this.GetConfigName(), new OpinionFlagEffectConfig(this.ApprovalAmount.GetValue() / 100, Parameters.GetString("Opinion.RulerGeneralOpinionFlagEffect.InstallationDescriptionPrefix", true) + " " + this.GetInstallationName()));
    }

    /// <summary>
    /// Gets the flag effect config object.
    /// </summary>
    /// <returns>The config object.</returns>
    public override IFlagEffect Get(StarSystem starSystem)
    {
      // The config name used here must be the same one OnLoad registered under.
      return starSystem == null ? null : RulerGeneralOpinionFlagEffect.Get(this.Game, this.GetConfigName(), starSystem);
    }

    /// <summary>
    /// Gets the shortened description.
    /// </summary>
    /// <param name="starSystem">The star system.</param>
    /// <returns>The short description.</returns>
    public override LazyText GetShortDescription(StarSystem starSystem)
    {
      // The temporary effect is disposed when the using block ends, which returns it to the pool
      // once the text is built.
      using (RulerGeneralOpinionFlagEffect flag = Get(starSystem) as RulerGeneralOpinionFlagEffect)
      {
        return flag.GetShortDescription();
      }
    }
  }
}
