/*
 * Lets the actor pull back the ambassador their own house sent to the target house. It mirrors the
 * expel action but reads the embassy from the actor's side. Validity comes from the diplomacy
 * domain's CanRecallAmbassador. Do, the suggestion list and the text parameters each repeat the
 * same ambassador lookup rather than storing it once.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.DiplomacySys
{
  internal class RecallAmbassadorAction : CharacterActionOnTargetHouse
  {
    public RecallAmbassadorAction(Game game, Character actor, House targetHouse)
      : base(game, actor, targetHouse)
    {
    }

    public override string Name
    {
      get { return "Diplomacy.RecallAmbassadorAction"; }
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
      return Game.Domains.Get<DiplomacyDom>().CanRecallAmbassador(Actor, TargetHouse, invalidReason);
    }

    public override IEnumerable<SuggestedInfo> GetSuggestedInfo()
    {
      var suggestion = new List<SuggestedInfo>();
      suggestion.Add(new SuggestedInfo(TargetHouse));
      suggestion.Add(new SuggestedInfo(Actor.House.Get<HouseDiplomacy>().GetAmbassadorSentTo(TargetHouse)));
      return suggestion;
    }

    public override void Do()
    {
      // Unlike the expel action, the domain call receives only the ambassador found on the actor's
      // house, not the actor or the target house.
      Game.Domains.Get<DiplomacyDom>().RecallAmbassador(Actor.House.Get<HouseDiplomacy>().GetAmbassadorSentTo(TargetHouse));
    }

    protected override Dictionary<string, object> GetTextParameterDictionary()
    {
      var dictionary = base.GetTextParameterDictionary();
      dictionary["Ambassador"] = Actor.House.Get<HouseDiplomacy>().GetAmbassadorSentTo(TargetHouse);
      return dictionary;
    }
  }
}
