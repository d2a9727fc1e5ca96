/*
 * Offers swapping one of the actor's own ambassadors as a player action under Politics >
 * Diplomacy. Validity, cost and the work itself all go through the DiplomacyDom swap event. The
 * text parameters and suggested info both look up the house that the target character was sent to.
 */
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.DiplomacySys;
using Telmetra.StarDynasties.Engine.Simulation.Diplomacy.Scripts;
using Telmetra.StarDynasties.Engine.Text;
using System.Collections.Generic;
namespace Telmetra.StarDynasties.Engine.Simulation.Diplomacy.Actions {
    internal class SwapAmbassadorActionType : CharacterActionOnTargetCharacter {
    public SwapAmbassadorActionType(Game game, Character actor, Character targetCharacter)
      : base(game, actor, targetCharacter) {
    }
    public override string Name {
      get {
        return "Diplomacy.SwapAmbassadorAction";
      }
    }
    public override Cost Cost {
      get {
        return SwapAmbassadorEvent.StandardCost;
      }
    }
    public override string HelpTopic {
      get {
        return "ambassador";
      }
    }
    public override string[] GetHierarchy() {
      return new string[3] {
        "Politics",
        "Diplomacy",
        "Swap Ambassador"
      };
    }
    protected override Dictionary<string, object> GetTextParameterDictionary() {
      Dictionary<string, object> targetParameterDictionary = base.GetTextParameterDictionary();
      // This is the same lookup GetSuggestedInfo makes. It is taken from the target's own house,
      // so it names the receiving house, which fills both TargetHouse and TargetDomain.
      House targetHouse = this.TargetCharacter.House.Get<HouseDiplomacy>().GetHouseAmbassadorSentTo(this.TargetCharacter);
      targetParameterDictionary["TargetHouse"] = (object) targetHouse;
      targetParameterDictionary["TargetDomain"] = (object) targetHouse.GetDomain();
      return targetParameterDictionary;
    }
    public override VisibleValidity GetValidityExt(LazyText invalidReason) {
      // The swap event hides the action unless three things hold: the actor is current and a
      // ruler, the target is an ambassador, and both share a house. It shows the action as
      // invalid, with a reason, when the house has no candidate to send instead.
      return this.Game.Domains.Get<DiplomacyDom>().SwapAmbassador.CanSwapAmbassador(this.Actor, this.TargetCharacter, invalidReason);
    }
    public override IEnumerable<SuggestedInfo> GetSuggestedInfo() {
      return (IEnumerable<SuggestedInfo>) new List<SuggestedInfo>() {
        new SuggestedInfo(this.TargetCharacter),
        new SuggestedInfo(this.TargetCharacter.House.Get<HouseDiplomacy>().GetHouseAmbassadorSentTo(this.TargetCharacter))
      };
    }
    public override void Do() {
      // The action cost is refunded and Do is passed applyCost true with keeping allowed, so the
      // cost is charged only when a new ambassador is picked.
      SwapAmbassadorEvent.StandardCost.Refund(this.Actor);
      // The swap event checks validity again before opening the decision in which the actor keeps
      // the current ambassador or picks a replacement.
      this.Game.Domains.Get<DiplomacyDom>().SwapAmbassador.Do(this.Actor, this.TargetCharacter, true, true);
    }
  }
}
