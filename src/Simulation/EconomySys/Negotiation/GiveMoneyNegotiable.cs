/*
 * Negotiable in which the actor gives the target a fixed amount of money. Get takes an instance
 * from the pool, sets the amount, and sets it up as a response negotiable that both sides see at
 * the highest importance. Initialize caches both economies and the economy domain, and OnRelease
 * clears them for reuse. When acceptance is weighed, AppendAcceptFactors writes the post-transfer
 * wealth into each side's masked wealth and adds the wealth utility factor, which compares masked
 * with real wealth. Accepted performs the real transfer.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Simulation.Negotiation;
using Telmetra.StarDynasties.Engine.Simulation.Negotiation.Utility;

namespace Telmetra.StarDynasties.Engine.Simulation.EconomySys.Negotiation {
  [SuppressMessage("ReSharper", "RedundantNameQualifier")]
  internal class GiveMoneyNegotiable : Telmetra.StarDynasties.Engine.Simulation.Negotiation.Negotiable {
    [PersistableField]
    private float Amount;

    private Telmetra.StarDynasties.Engine.EconomySys.CharacterEconomy ActorEconomy;
    private Telmetra.StarDynasties.Engine.EconomySys.CharacterEconomy TargetEconomy;
    private Telmetra.StarDynasties.Engine.EconomySys.EconomyDom EconomyDom;

    public static GiveMoneyNegotiable Get(
      Game game,
      Character actor,
      Character targetCharacter,
      float amount
    ) {
      var negotiable
        = DisposablePooledObject.Get<GiveMoneyNegotiable>(() => new GiveMoneyNegotiable());
      negotiable.Amount = amount;
      negotiable.InitializeNegotiable(
        game,
        "Economy.GiveMoneyNegotiable",
        actor,
        targetCharacter,
        Telmetra.StarDynasties.Engine.Simulation.Negotiation.NegotiableType.Response
      );
      negotiable.ActorVisibility = MinimumImportance.Highest;
      negotiable.TargetVisibility = MinimumImportance.Highest;
      return negotiable;
    }

    // No public parameterless constructor (eliminates accidental use of no-arg constructor)
    // serialization-friendly/private constructors
    protected GiveMoneyNegotiable() {}

    public override bool Equals(object obj) {
      // The cast runs only after base.Equals returns true, because && short-circuits.
      return base.Equals(obj) && this.Amount == ((GiveMoneyNegotiable) obj).Amount;
    }

    public override int GetHashCode() {
      // Mixes the amount into the base hash, so objects that are equal under Equals also hash
      // alike.
      return base.GetHashCode() * 23 + this.Amount.GetHashCode();
    }

    protected override void OnRelease() {
      base.OnRelease();
      this.ActorEconomy = null;
      this.TargetEconomy = null;
      this.EconomyDom = null;
    }

    public override void Initialize(Game game) {
      base.Initialize(game);
      this.ActorEconomy = this.Actor.Get<Telmetra.StarDynasties.Engine.EconomySys.CharacterEconomy>();
      this.TargetEconomy
        = this.TargetCharacter.Get<Telmetra.StarDynasties.Engine.EconomySys.CharacterEconomy>();
      this.EconomyDom
        = this.Game.Domains.Get<Telmetra.StarDynasties.Engine.EconomySys.EconomyDom>();
    }

    public override void Accepted(GiveContext context) {
      // Debits the actor and credits the target by the same amount, so the total wealth of the
      // pair is unchanged.
      this.ActorEconomy.AddWealth(-this.Amount);
      this.TargetEconomy.AddWealth(this.Amount);
    }

    public override void AppendAcceptFactors(
      IList<IUtilityFactor> factorList,
      Character character
    ) {
      Telmetra.StarDynasties.Engine.EconomySys.CharacterEconomy actorEconomy
        = Actor.Get<Telmetra.StarDynasties.Engine.EconomySys.CharacterEconomy>();
      if (actorEconomy != null) {
        // Masked wealth holds a what-if value. An actor with 100 giving 30 is set to 70, and a
        // target with 50 is set to 80. Real wealth is not touched.
        actorEconomy.MaskedWealth.Set(actorEconomy.Wealth - Amount);
      }

      Telmetra.StarDynasties.Engine.EconomySys.CharacterEconomy targetEconomy
        = TargetCharacter.Get<Telmetra.StarDynasties.Engine.EconomySys.CharacterEconomy>();
      if (targetEconomy != null) {
        targetEconomy.MaskedWealth.Set(targetEconomy.Wealth + Amount);
      }

      // The shared wealth factor turns the gap between masked and real wealth into utility.
      factorList.Add(EconomyDom.WealthUtilityFactor);
    }

    protected override void PopulateTextGenerationDictionary(
      Dictionary<string, object> textDictionary
    ) {
      base.PopulateTextGenerationDictionary(textDictionary);
      // Exposes the amount to text templates under the key Amount.
      textDictionary["Amount"] = Amount;
    }
  }
}
