/*
 * Prudency delta from home investment. A current ruler whose home system has an economy gets the
 * full cost of investment below infrastructure level 10 and half of it from level 10 up, so a cost
 * of 200 at level 12 gives 100. Everyone else gets the medium money cost.
 */
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.EconomySys;

namespace Telmetra.StarDynasties.Engine.Simulation.EconomySys.MoneyPrudency {
  internal class BasicPrudencyFactor : IMoneyPrudencyFactor {
    public float GetPrudencyPointDelta(Character character) {
      if (character.IsCurrent() && character.IsRuler()) {
        StarSystem homeSystem = character.GetHomeSystem();
        if (homeSystem != null) {
          var economy = homeSystem.Get<Telmetra.StarDynasties.Engine.EconomySys.StarEconomy>();
          if (economy != null) {
            if (economy.InfrastructureLevel < 10) {
              return economy.GetCostOfInvestment();
            } else {
              return economy.GetCostOfInvestment() / 2;
            }
          }
        }
      }

      return Cost.Money_Medium.Money;
    }
  }
}
