using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.UI;

namespace Telmetra.StarDynasties.Engine.Simulation.OpinionSys.FlagEffects
{
  /// <summary>
  /// Used for one character's approval of another specific character.
  /// </summary>
  internal class ToOpinionFlagEffect : OpinionFlagEffect<OpinionFlagEffectConfig>
  {
    /// <summary>
    /// The target character.
    /// </summary>
    [PersistableField]
    private Character TargetCharacter;

    /// <summary>
    /// Gets the ToOpinionFlagEffect for the given game, configName, sourceCharacter and target character.
    /// </summary>
    /// <param name="game">The game.</param>
    /// <param name="configName">The name of the config.</param>
    /// <param name="sourceCharacter">The acting character.</param>
    /// <param name="targetCharacter">The target character.</param>
    /// <returns>The opinion flag effect.</returns>
    public static ToOpinionFlagEffect Get(Game game, string configName, Character sourceCharacter, Character targetCharacter)
    {
      // Pooled instances are reused, so TargetCharacter is set again on every Get and cleared in
      // OnRelease.
      ToOpinionFlagEffect flag = DisposablePooledObject.Get<ToOpinionFlagEffect>(() =>
      {
        return new ToOpinionFlagEffect();
      });

      // The source character is the flag's Entity, and SourceCharacter reads it back from there.
      flag.InitializeOpinionFlagEffect(game, configName, sourceCharacter);
      // This is set after initialisation. Any base logic that reads TargetCharacter during
      // InitializeOpinionFlagEffect would see the previous or null value.
      flag.TargetCharacter = targetCharacter;

      return flag;
    }

    /// <summary>
    /// Gets the acting character.
    /// </summary>
    private Character SourceCharacter
    {
      get
      {
        return Entity as Character;
      }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ToOpinionFlagEffect"/> class.
    /// </summary>
    private ToOpinionFlagEffect()
    {
    }

    /// <summary>
    /// Gets the description of this instance.
    /// </summary>
    /// <returns>The description of this instance.</returns>
    public override LazyText GetDescription()
    {
      return Game.GetText(
        "Opinion.ToOpinionFlagEffect.Description",
        "Amount",
        (Config.Amount * 100f).ToString("n0"),
        "SourceCharacter",
        SourceCharacter,
        "TargetCharacter",
        TargetCharacter);
    }

    /// <summary>
    /// Called when released and it is safe to release inner references.
    /// </summary>
    protected override void OnRelease()
    {
      // TargetCharacter is cleared after the base release, so a pooled instance holds no reference
      // to a character.
      base.OnRelease();

      TargetCharacter = null;
    }

    /// <summary>
    /// Whether this flag applies to the relationship defined by the two characters.
    /// </summary>
    /// <param name="sourceCharacter">The first character.</param>
    /// <param name="targetCharacter">The second character.</param>
    /// <returns>True if applicable.</returns>
    public override bool IsApplicableTo(Character sourceCharacter, Character targetCharacter)
    {
      // This applies only to the exact source and target pair, in that direction.
      return sourceCharacter == this.SourceCharacter && targetCharacter == this.TargetCharacter;
    }

    /// <summary>
    /// Gets the approval the source character has of the target character from the flag.
    /// </summary>
    /// <param name="sourceCharacter">The source character.</param>
    /// <param name="targetCharacter">The target character.</param>
    /// <returns>The approval.</returns>
    public override float GetApproval(Character sourceCharacter, Character targetCharacter)
    {
      return this.Config.Amount;
    }

    /// <summary>
    /// Gets the approval description between the relationship defined by the two characters.
    /// </summary>
    /// <returns>The approval description.</returns>
    public override LazyText GetApprovalDescription()
    {
      return this.Game.ParsingManager.AppendParsedText(
        this.Config.DescriptionScript,
        "SourceCharacter",
        this.SourceCharacter,
        "TargetCharacter",
        this.TargetCharacter);
    }

    /// <summary>
    /// Gets the general approval that this flag provides without regard to a relationship.
    /// </summary>
    /// <returns>The approval.</returns>
    public override float GetGeneralApproval()
    {
      // The bonus is tied to one specific pair, so it adds nothing to general approval.
      return 0;
    }

    /// <summary>
    /// Called when this flag was freshly added.
    /// </summary>
    protected override void OnAdded()
    {
      // Only this pair's cached approval is recalculated. A general-bonus flag would affect many
      // pairs and is not handled here.
      Game.Domains.Get<RelationshipsDom>().RecalculateApproval(this.SourceCharacter, this.TargetCharacter);
    }

    /// <summary>
    /// Called when this flag is removed.
    /// </summary>
    protected override void OnRemoved()
    {
      // Removal recalculates the same pair, so the cached approval drops the bonus again.
      Game.Domains.Get<RelationshipsDom>().RecalculateApproval(this.SourceCharacter, this.TargetCharacter);
    }
  }
}
