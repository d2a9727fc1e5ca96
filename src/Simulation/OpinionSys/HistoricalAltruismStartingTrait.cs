using Telmetra.StarDynasties.Engine.Simulation.Flags;

namespace Telmetra.StarDynasties.Engine.Simulation.OpinionSys
{
  /// <summary>
  /// The trait.
  /// </summary>
  internal class HistoricalAltruismStartingTrait : StartingTrait
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="HistoricalAltruismStartingTrait"/> class.
    /// </summary>
    public HistoricalAltruismStartingTrait()
      : base("Opinion.HistoricalAltruism.StartingTrait", 5)
    {
      // The altruism and cruelty starting traits exclude each other.
      AddIncompatibleType(typeof(HistoricalCrueltyStartingTrait));
    }

    /// <summary>
    /// Applies the needed function to the player house.
    /// </summary>
    /// <param name="game">The game in which the trait is being applied..</param>
    public override void Apply(Game game)
    {
      // This assumes the player house exists and has an EntityFlags component.
      EntityFlags flags = game.PlayerHouse.Get<EntityFlags>();
      IEntityFlag flag = HistoricalAltruismStartingTraitFlag.Get(game, game.PlayerHouse);
      // The flag is stored under its own Name, which comes from the fixed config key.
      flags.AddFlag(flag.Name, flag);
    }
  }
}
