/*
 * Prudency delta from traits. Satisfied lowers it by the small money cost and Greedy raises it by
 * the same amount. Satisfied is checked first, so it wins if both are present. A character with no
 * traits component gives 0.
 */
using Telmetra.StarDynasties.Engine.Simulation.Traits;
using Telmetra.StarDynasties.Engine.Simulation.Traits.Core;

namespace Telmetra.StarDynasties.Engine.Simulation.EconomySys.MoneyPrudency {
  internal class TraitPrudencyFactor : IMoneyPrudencyFactor {
    public float GetPrudencyPointDelta(Character character) {
      EntityTraits entityTraits = character.Get<EntityTraits>();
      if (entityTraits != null) {
        if (entityTraits.Is<Satisfied>()) {
          return -Actions.Cost.Money_Small.Money;
        } else if (entityTraits.Is<Greedy>()) {
          return Actions.Cost.Money_Small.Money;
        }
      }

      // no delta effect
      return 0;
    }
  }
}
