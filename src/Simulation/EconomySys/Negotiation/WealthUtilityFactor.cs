/*
 * Utility factor for a change in wealth. It is the difference between a diminishing, loss-averse
 * value of the character's masked wealth and the same value of their real wealth, each scaled by
 * 0.25. Negotiables set masked wealth to a what-if amount before this runs, so unchanged wealth
 * scores 0.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.EconomySys;
using Telmetra.StarDynasties.Engine.Simulation.Negotiation;
using Telmetra.StarDynasties.Engine.Simulation.Negotiation.Utility;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.EconomySys.Negotiation {
  [SuppressMessage("ReSharper", "RedundantCast")]
  internal class WealthUtilityFactor : UtilityFactor {
    public static readonly float WealthCurveMatch = PrototypicalUtility.WealthCurveMatch;
    public const float WealthMultiplier = 0.25f;

    public WealthUtilityFactor(Game game) : base(game, "Wealth") {}

    public override float GetValue(Character character) {
      var characterEconomy = character.Get<Telmetra.StarDynasties.Engine.EconomySys.CharacterEconomy>();
      if (characterEconomy == null) {
        return 0;
      }

      // Both wealth levels go through the curve before subtracting, so the result is the curved
      // gain or loss, not the raw one. A character with no economy component gives 0.
      return (float) NegotiationDom.DiminishingValueWithLossAversion(characterEconomy.MaskedWealth.Value, WealthCurveMatch)
             * WealthMultiplier
             - (float) NegotiationDom.DiminishingValueWithLossAversion(characterEconomy.Wealth, WealthCurveMatch)
             * WealthMultiplier;
    }

    public override void AppendName(Character character, LazyText text, TextContext context) {
      var characterEconomy = character.Get<Telmetra.StarDynasties.Engine.EconomySys.CharacterEconomy>();
      if (characterEconomy != null) {
        // Equal wealth falls through to "Lost" with a zero amount. The shown amount is the
        // absolute difference, passed as a money-only cost.
        if (characterEconomy.MaskedWealth.Value > characterEconomy.Wealth) {
          text.Append("Gained ");
        } else {
          text.Append("Lost ");
        }

        text.Append(new Cost(0, Math.Abs(characterEconomy.MaskedWealth.Value - characterEconomy.Wealth)));
      }
    }

    /// <summary>
    /// The curve value of real wealth scaled by 0.25, with no masked state involved.
    /// </summary>
    public float GetPrototypicalUtility(Character character) {
      return (float) NegotiationDom.DiminishingValueWithLossAversion(
        character.Get<Telmetra.StarDynasties.Engine.EconomySys.CharacterEconomy>().Wealth, WealthCurveMatch
      )
      * WealthMultiplier;
    }
  }
}
