using Telmetra.StarDynasties.Engine.Creator;
using Telmetra.StarDynasties.Engine.Creator.Editor;
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Simulation.Flags;
using Telmetra.StarDynasties.Engine.Simulation.Flags.Creator;
using Telmetra.StarDynasties.Engine.Simulation.OpinionSys.FlagEffects;

namespace Telmetra.StarDynasties.Engine.Simulation.OpinionSys.Creator
{
  /// <summary>
  /// Options for creating the to opinion flag effect
  /// </summary>
  [UseReadableName("Opinion - Of Another Character")]
  internal class ToOpinionFlagEffectNode : FlagEffectNode<Character>
  {
    /// <summary>
    /// The character that the source character will feel special about.
    /// </summary>
    private Link<Character> TargetCharacterLink;

    /// <summary>
    /// The source character's approval of the target character.
    /// </summary>
    private StoryNumberNode ApprovalAmount;

    /// <summary>
    /// The description of the approval rationale.
    /// </summary>
    private StoryStringNode DescriptionScript;

    /// <summary>
    /// Initializes a new instance of the <see cref="ToOpinionFlagEffectNode"/> class.
    /// </summary>
    public ToOpinionFlagEffectNode()
      : base(null, null)
    {
      this.Serialization.TextKeyName = "ToOpinionFlagEffect";
      // Get returns no effect until this link resolves to a character.
      this.AddFixedChild(this.TargetCharacterLink = new Link<Character>("Target Character", false));
      // The editor range is -50 to 50 percent. OnLoad divides it by 100.
      this.AddFixedChild(this.ApprovalAmount = new StoryNumberNode("Approval", 0, -50, 50));
      this.AddFixedChild(this.DescriptionScript = new StoryStringNode(StringPropertySize.Small, false, null, "Approval Description", "This will be shown as the approval reason in the opinion list.  You have access\r\nto {SourceCharacter} and {TargetCharacter} as context.", null));
      this.DescriptionScript.Serialization.Mode = SerializationMode.TextAttribute;
    }

    /// <summary>
    /// Called when this node was read from a configuration file.
    /// </summary>
    /// <param name="creatorPack">The creator pack.</param>
    protected override void OnLoad(CreatorPack creatorPack)
    {
      base.OnLoad(creatorPack);

      // The value is divided by 100, so -10 in the editor becomes -0.1. The config is registered
      // under TextKey, which Get passes back as the config name.
      creatorPack.SetConfig(this.TextKey, new OpinionFlagEffectConfig(this.ApprovalAmount.GetValue() / 100, this.DescriptionScript.GetValue()));
    }

    /// <summary>
    /// Gets the flag effect config object.
    /// </summary>
    /// <returns>The config object.</returns>
    public override IFlagEffect Get(Character sourceCharacter)
    {
      // If either character is missing, the method returns null instead of an effect.
      if (sourceCharacter != null)
      {
        Character targetCharacter = this.TargetCharacterLink.Get();

        if (targetCharacter != null)
        {
          return ToOpinionFlagEffect.Get(this.Game, this.TextKey, sourceCharacter, targetCharacter);
        }
      }

      return null;
    }
  }
}
