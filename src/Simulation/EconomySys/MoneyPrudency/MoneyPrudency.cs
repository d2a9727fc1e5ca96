/*
 * Calculation node that scores how cautious the context's Actor should be about a spend. It
 * compares the wealth left after spending with the character's money prudency point from the
 * economy domain. The spend is either a fixed amount or a float read from the context under
 * SpendKey. Prudency points are cached per character and discarded whenever game time moves past
 * the cache timestamp.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.EconomySys;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Simulation.EconomySys.MoneyPrudency {
  internal class MoneyPrudency : CalculationNode {
    private readonly string SpendKey;
    private readonly EconomyDom EconomyDom;
    /// <summary>
    /// Prudency points per character, valid only for CacheTimestamp.
    /// </summary>
    private readonly Dictionary<Character,float> CachedPrudencyPoint;

    private float FixedSpend;

    private WorldTime CacheTimestamp;

    protected MoneyPrudency(Game game) : base(game) {
      CachedPrudencyPoint = new Dictionary<Character, float>();
      EconomyDom = Game.Domains.Get<EconomyDom>();
    }

    public MoneyPrudency(Game game, float fixedSpend) : this(game) {
      FixedSpend = fixedSpend;
    }

    public MoneyPrudency(Game game, string spendKey) : this(game) {
      SpendKey = spendKey;
    }

    public override Text.LazyText GetName(Dictionary<string, object> context) {
      if (SpendKey.IsNullOrEmpty()) {
        return Text.LazyText.Get("Prudency around money, assuming a spend of " + FixedSpend.ToString("n0") + " [-1..1] where -1 = uncaring, 1 = desperate");
      } else {
        return Text.LazyText.Get("Prudency around money, assuming a spend of SpendKey [-1..1] where -1 = uncaring, 1 = desperate");
      }
    }

    public override float GetValue(Dictionary<string, object> context) {
      Character character = context.GetCharacter("Actor");
      if (character == null) {
        return 0;
      }

      float spend = GetSpend(context);

      float prudencyPoint = GetMoneyPrudencyPoint(character);

      var economy = character.Get<Telmetra.StarDynasties.Engine.EconomySys.CharacterEconomy>();
      float remainingMonies = economy.Wealth - spend;
      // Below the point, the score is above 0: wealth 80, spend 30 and point 100 leave 50, giving
      // 1 - 50/100 = 0.5. At or above the point, the score falls toward -1: 400 left gives 100/400
      // - 1 = -0.75. Exactly at the point, both formulas give 0.
      if (remainingMonies < prudencyPoint) {
        return 1 - remainingMonies / prudencyPoint;
      } else {
        return prudencyPoint / remainingMonies - 1;
      }
    }

    protected virtual float GetSpend(Dictionary<string, object> context) {
      if (SpendKey.IsNullOrEmpty()) {
        return FixedSpend;
      } else {
        // The context value must be a boxed float. A missing key throws, and so does another boxed
        // type.
        return (float) context[SpendKey];
      }
    }

    private float GetMoneyPrudencyPoint(Character character) {
      float moneyPrudencyPoint;
      // The first call, or the first call after time advances, clears every cached entry before
      // storing this character's point, so no value outlives the time it was computed at.
      if (CacheTimestamp == null || Game.Galaxy.CurrentTime.IsLaterThan(CacheTimestamp)) {
        CachedPrudencyPoint.Clear();
        CacheTimestamp = Game.Galaxy.CurrentTime;
        CachedPrudencyPoint[character] = moneyPrudencyPoint = EconomyDom.GetMoneyPrudencyPoint(character);
      } else if (!CachedPrudencyPoint.TryGetValue(character, out moneyPrudencyPoint)) {
        CachedPrudencyPoint[character] = moneyPrudencyPoint = EconomyDom.GetMoneyPrudencyPoint(character);
      }

      return moneyPrudencyPoint;
    }
  }
}
