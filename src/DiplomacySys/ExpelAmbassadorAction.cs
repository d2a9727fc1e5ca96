/*
 * Lets the actor expel the ambassador that the target house has posted to the actor's own house.
 * The diplomacy domain's CanExpelAmbassador decides whether the action is allowed and fills
 * invalidReason when it refuses. Do hands the actor and the target house to the domain's expel
 * event.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.DiplomacySys
{
  internal class ExpelAmbassadorAction : CharacterActionOnTargetHouse
  {
    public ExpelAmbassadorAction(Game game, Character actor, House targetHouse)
      : base(game, actor, targetHouse)
    {
    }

    public override string Name
    {
      get { return "Diplomacy.ExpelAmbassadorAction"; }
    }

    public override Cost Cost
    {
      get { return Cost.AP_Small; }
    }

    public override string HelpTopic
    {
      get { return "ambassador"; }
    }

    public override string[] GetHierarchy()
    {
      return new[] { "Politics", "Diplomacy" };
    }

    public override VisibleValidity GetValidityExt(LazyText invalidReason)
    {
      return Game.Domains.Get<DiplomacyDom>().CanExpelAmbassador(Actor, TargetHouse, invalidReason);
    }

    public override IEnumerable<SuggestedInfo> GetSuggestedInfo()
    {
      var suggestion = new List<SuggestedInfo>();
      suggestion.Add(new SuggestedInfo(TargetHouse));
      // The ambassador is looked up from the target house's side, as the one it sent to the
      // actor's house. The same lookup feeds the Ambassador text parameter below.
      suggestion.Add(new SuggestedInfo(TargetHouse.Get<HouseDiplomacy>().GetAmbassadorSentTo(Actor.House)));
      return suggestion;
    }

    public override void Do()
    {
      Game.Domains.Get<DiplomacyDom>().ExpelAmbassadorEvent.ExpelAmbassador(Actor, TargetHouse);
    }

    protected override Dictionary<string, object> GetTextParameterDictionary()
    {
      var dictionary = base.GetTextParameterDictionary();
      dictionary["Ambassador"] = TargetHouse.Get<HouseDiplomacy>().GetAmbassadorSentTo(Actor.House);
      return dictionary;
    }
  }
}
