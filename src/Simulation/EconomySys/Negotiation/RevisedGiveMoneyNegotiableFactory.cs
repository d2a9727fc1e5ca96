/*
 * Negotiable factory that offers the target gifts of money in a ladder of amounts below the
 * actor's wealth. It does not generate asks and is gated by the negotiation tutorial lock. The
 * negotiation type argument does not affect the offers.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.RevisedTutorial;
using Telmetra.StarDynasties.Engine.Simulation.Negotiation;

namespace Telmetra.StarDynasties.Engine.Simulation.EconomySys.Negotiation {
  internal class RevisedGiveMoneyNegotiableFactory : NegotiableFactory {
    public RevisedGiveMoneyNegotiableFactory(Game game) : base(game) {
      GeneratesAsks = false;
      TutorialLock = TutorialLock.Negotiation;
    }

    public override void AppendNegotiables(
      Character actor,
      Character targetCharacter,
      NegotiableType negType,
      IList<Negotiable> negotiableList
    ) {
      var actorEconomy = actor.Get<Telmetra.StarDynasties.Engine.EconomySys.CharacterEconomy>();

      // Amounts climb in steps of 5 up to the small cost, steps of 10 up to the medium cost, steps
      // of 20 up to the large cost and steps of 40 beyond that. Each loop starts exactly at the
      // previous band's bound. Every offer is strictly below current wealth, so wealth of 12 with
      // a higher small cost yields only 5 and 10.
      for (float money = 5; money < Cost.Money_Small.Money && money < actorEconomy.Wealth; money += 5) {
        negotiableList.Add(GiveMoneyNegotiable.Get(Game, actor, targetCharacter, money));
      }
      for (float money = Cost.Money_Small.Money; money < Cost.Money_Medium.Money && money < actorEconomy.Wealth; money += 10) {
        negotiableList.Add(GiveMoneyNegotiable.Get(Game, actor, targetCharacter, money));
      }
      for (float money = Cost.Money_Medium.Money; money < Cost.Money_Large.Money && money < actorEconomy.Wealth; money += 20) {
        negotiableList.Add(GiveMoneyNegotiable.Get(Game, actor, targetCharacter, money));
      }
      for (float money = Cost.Money_Large.Money; money < actorEconomy.Wealth; money += 40) {
        negotiableList.Add(GiveMoneyNegotiable.Get(Game, actor, targetCharacter, money));
      }
    }
  }
}
