/*
 * Supplies the tax-level choices: each overload yields three SetTaxLevelAction objects, for Low,
 * Medium and High, all acting as the game's player character. The parameterless overload yields
 * them unconditionally. The house, faction and league overloads yield them only when
 * IsPlayerHouse, IsPlayerFaction or IsPlayerLeague holds for the given entity, and otherwise yield
 * an empty sequence.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Data.Entities;

namespace Telmetra.StarDynasties.Engine.EconomySys.Actions
{
  internal class SetTaxLevelPlayerActionFactory : PlayerActionFactory
  {
    public SetTaxLevelPlayerActionFactory(Game game)
      : base(game)
    {
    }

    public override IEnumerable<ICharacterAction> GetActions()
    {
      yield return new SetTaxLevelAction(Game, Game.PlayerCharacter, TaxLevel.Low);
      yield return new SetTaxLevelAction(Game, Game.PlayerCharacter, TaxLevel.Medium);
      yield return new SetTaxLevelAction(Game, Game.PlayerCharacter, TaxLevel.High);
    }

    public override IEnumerable<ICharacterAction> GetActions(House house)
    {
      // These are iterator methods, so this check and the action construction run only when the
      // result is enumerated. Each enumeration builds fresh action objects.
      if (house.IsPlayerHouse())
      {
        yield return new SetTaxLevelAction(Game, Game.PlayerCharacter, TaxLevel.Low);
        yield return new SetTaxLevelAction(Game, Game.PlayerCharacter, TaxLevel.Medium);
        yield return new SetTaxLevelAction(Game, Game.PlayerCharacter, TaxLevel.High);
      }
    }

    public override IEnumerable<ICharacterAction> GetActions(Faction faction)
    {
      if (faction.IsPlayerFaction())
      {
        yield return new SetTaxLevelAction(Game, Game.PlayerCharacter, TaxLevel.Low);
        yield return new SetTaxLevelAction(Game, Game.PlayerCharacter, TaxLevel.Medium);
        yield return new SetTaxLevelAction(Game, Game.PlayerCharacter, TaxLevel.High);
      }
    }

    public override IEnumerable<ICharacterAction> GetActions(League league)
    {
      if (league.IsPlayerLeague())
      {
        yield return new SetTaxLevelAction(Game, Game.PlayerCharacter, TaxLevel.Low);
        yield return new SetTaxLevelAction(Game, Game.PlayerCharacter, TaxLevel.Medium);
        yield return new SetTaxLevelAction(Game, Game.PlayerCharacter, TaxLevel.High);
      }
    }
  }
}
