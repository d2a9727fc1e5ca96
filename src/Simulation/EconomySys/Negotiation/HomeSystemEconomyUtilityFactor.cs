/*
 * Utility factor measuring how a negotiation outcome changes the wealth that a character's home
 * system yields. GetValue reads house, headship, home system and ruling house through the core
 * domain's masked traversal, so it sees the what-if state. It then subtracts
 * GetPrototypicalUtility, which uses the real state.
 */
using System.Diagnostics.CodeAnalysis;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Negotiation.Utility;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.EconomySys.Negotiation {
  [SuppressMessage("ReSharper", "RedundantNameQualifier")]
  [SuppressMessage("ReSharper", "RedundantCast")]
  internal class HomeSystemEconomyUtilityFactor : UtilityFactor {
    public const float HomeSystemEconomyMultiplier = 25f;

    private readonly Telmetra.StarDynasties.Engine.Simulation.Core.CoreDom CoreDom;

    public HomeSystemEconomyUtilityFactor(Game game) : base(game, null) {
      CoreDom = Game.Domains.Get<Telmetra.StarDynasties.Engine.Simulation.Core.CoreDom>();
    }

    public override void AppendName(Character character, LazyText text, TextContext context) {
      text.Append(
        "Wealth of ",
        character.GetHomeSystem()
      );
    }

    public override float GetValue(Character character) {
      float wealthProduced = 0;

      House house = CoreDom.MaskedTraversal.GetHouse(character);
      // Only the masked head of a house that still rules its masked home system counts. Anyone
      // else scores 0 before the subtraction.
      if (CoreDom.MaskedTraversal.GetCurrentHead(house) == character) {
        StarSystem homeSystem = CoreDom.MaskedTraversal.GetHomeSystem(house);
        if (CoreDom.MaskedTraversal.GetRulingHouse(homeSystem) == house) {
          var economy = homeSystem.Get<Telmetra.StarDynasties.Engine.EconomySys.StarEconomy>();
          if (economy != null) {
            wealthProduced = economy.GetMaskedBaseWealthGenerated() * HomeSystemEconomyMultiplier;
          }
        }
      }
      // Masked base wealth 4 against a real 3 gives 4*25 - 3*25 = 25. Losing rule of the system in
      // the masked state gives 0 - 75 = -75.
      return wealthProduced - GetPrototypicalUtility(character);
    }

    public float GetPrototypicalUtility(Character character) {
      // Only a current ruler has a baseline; every other character returns 0.
      if (character.IsCurrent() && character.IsRuler()) {
        return character.House.HomeSystem
               .Get<Telmetra.StarDynasties.Engine.EconomySys.StarEconomy>().GetBaseWealthGenerated()
               * HomeSystemEconomyMultiplier;
      }
      return 0;
    }
  }
}
