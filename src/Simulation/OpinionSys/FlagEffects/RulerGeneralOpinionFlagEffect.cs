using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.UI;

namespace Telmetra.StarDynasties.Engine.Simulation.OpinionSys.FlagEffects
{
  /// <summary>
  /// Used for general approval of the current ruler of a star system.
  /// </summary>
  internal class RulerGeneralOpinionFlagEffect : OpinionFlagEffect<OpinionFlagEffectConfig>
  {
    /// <summary>
    /// Gets the RulerGeneralOpinionFlagEffect for the given game, configName, and star system.
    /// </summary>
    /// <param name="game">The game.</param>
    /// <param name="configName">The name of the config.</param>
    /// <param name="starSystem">The star system.</param>
    /// <returns>The opinion flag effect.</returns>
    public static RulerGeneralOpinionFlagEffect Get(Game game, string configName, StarSystem starSystem)
    {
      // Pooled instances are reused, so all state must be set in InitializeOpinionFlagEffect on
      // each Get.
      RulerGeneralOpinionFlagEffect flag = DisposablePooledObject.Get<RulerGeneralOpinionFlagEffect>(() =>
      {
        return new RulerGeneralOpinionFlagEffect();
      });

      flag.InitializeOpinionFlagEffect(game, configName, starSystem);

      return flag;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="RulerGeneralOpinionFlagEffect"/> class.
    /// </summary>
    private RulerGeneralOpinionFlagEffect()
    {
    }

    /// <summary>
    /// Gets the description of this instance.
    /// </summary>
    /// <returns>The description of this instance.</returns>
    public override LazyText GetDescription()
    {
      // The amount is stored as a fraction. For example, 0.25 is shown as "25".
      return Game.GetText(
        "Opinion.RulerGeneralOpinionFlagEffect.Description",
        "Amount",
        (Config.Amount * 100f).ToString("n0"),
        "Entity",
        Entity);
    }

    /// <summary>
    /// Whether this flag applies to the relationship defined by the two characters.
    /// </summary>
    /// <param name="sourceCharacter">The first character.</param>
    /// <param name="targetCharacter">The second character.</param>
    /// <returns>True if applicable.</returns>
    public override bool IsApplicableTo(Character sourceCharacter, Character targetCharacter)
    {
      StarSystem starSystem = Entity as StarSystem;

      // The ruler is looked up on every call, so the bonus moves with control of the system. The
      // source character is not considered.
      return starSystem != null && starSystem.GetCurrentRuler() == targetCharacter;
    }

    /// <summary>
    /// Gets the approval the source character has of the target character from the flag.
    /// </summary>
    /// <param name="sourceCharacter">The source character.</param>
    /// <param name="targetCharacter">The target character.</param>
    /// <returns>The approval.</returns>
    public override float GetApproval(Character sourceCharacter, Character targetCharacter)
    {
      // The amount is the same for every source character, so it matches GetGeneralApproval.
      return Config.Amount;
    }

    /// <summary>
    /// Gets the approval description between the relationship defined by the two characters.
    /// </summary>
    /// <returns>The approval description.</returns>
    public override LazyText GetApprovalDescription()
    {
      // The description script can refer to {StarSystem}, as the editor help text for the matching
      // node says.
      return Game.ParsingManager.AppendParsedText(
        Config.DescriptionScript,
        "StarSystem",
        Entity,
        null);
    }

    /// <summary>
    /// Gets the general approval that this flag provides without regard to a relationship.
    /// </summary>
    /// <returns>The approval.</returns>
    public override float GetGeneralApproval()
    {
      // The same amount is given without regard to any relationship, because the bonus applies to
      // anyone looking at the ruler.
      return Config.Amount;
    }

    /// <summary>
    /// Gets a short description of the effect of this flag.
    /// </summary>
    /// <returns>The description of this instance.</returns>
    public LazyText GetShortDescription()
    {
      return Game.GetText(
        "Opinion.RulerGeneralOpinionFlagEffect.Description.Short",
        "Amount",
        (Config.Amount * 100f).ToString("n0"));
    }
  }
}
