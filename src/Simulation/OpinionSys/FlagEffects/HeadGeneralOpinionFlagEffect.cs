using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.UI;

namespace Telmetra.StarDynasties.Engine.Simulation.OpinionSys.FlagEffects
{
  /// <summary>
  /// Used for general approval of the current head of a house.
  /// </summary>
  internal class HeadGeneralOpinionFlagEffect : OpinionFlagEffect<OpinionFlagEffectConfig>
  {
    /// <summary>
    /// Gets the HeadGeneralOpinionFlagEffect for the given game, configName, and house.
    /// </summary>
    /// <param name="game">The game.</param>
    /// <param name="configName">The name of the config.</param>
    /// <param name="house">The house whose head is approved of.</param>
    /// <returns>The opinion flag effect.</returns>
    public static HeadGeneralOpinionFlagEffect Get(Game game, string configName, House house)
    {
      // Pooled instances are reused, so all state must be set in InitializeOpinionFlagEffect on
      // each Get.
      HeadGeneralOpinionFlagEffect flag = DisposablePooledObject.Get<HeadGeneralOpinionFlagEffect>(() =>
      {
        return new HeadGeneralOpinionFlagEffect();
      });

      flag.InitializeOpinionFlagEffect(game, configName, house);

      return flag;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="HeadGeneralOpinionFlagEffect"/> class.
    /// </summary>
    private HeadGeneralOpinionFlagEffect()
    {
    }

    /// <summary>
    /// Gets the description of this instance.
    /// </summary>
    /// <returns>The description of this instance.</returns>
    public override LazyText GetDescription()
    {
      // The amount is stored as a fraction. For example, 0.1 is shown as "10" with the "n0"
      // format.
      return Game.GetText(
        "Opinion.HeadGeneralOpinionFlagEffect.Description",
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
      House house = Entity as House;

      // The head is looked up on every call, so the bonus follows succession. The source character
      // is ignored, so every character gets the bonus toward that head.
      return house != null && house.GetCurrentHead() == targetCharacter;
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
      return Game.ParsingManager.AppendParsedText(Config.DescriptionScript, "StarSystem", Entity, null);
    }

    /// <summary>
    /// Gets the general approval that this flag provides without regard to a relationship.
    /// </summary>
    /// <returns>The approval.</returns>
    public override float GetGeneralApproval()
    {
      return Config.Amount;
    }

    /// <summary>
    /// Gets a short description of the effect of this flag.
    /// </summary>
    /// <returns>The description of this instance.</returns>
    public LazyText GetShortDescription()
    {
      // This gives the same percentage as GetDescription but without naming the entity.
      return Game.GetText(
        "Opinion.HeadGeneralOpinionFlagEffect.Description.Short",
        "Amount",
        (Config.Amount * 100f).ToString("n0"));
    }
  }
}
