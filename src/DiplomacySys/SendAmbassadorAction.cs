/*
 * Lets the actor's house post an ambassador to the target house, gated by the diplomacy domain's
 * CanSendAmbassador. It adds a third menu level under Politics and Diplomacy. It overrides neither
 * the suggestion list nor the text parameters.
 */
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.DiplomacySys
{
  internal class SendAmbassadorAction : CharacterActionOnTargetHouse
  {
    public SendAmbassadorAction(Game game, Character actor, House targetHouse)
      : base(game, actor, targetHouse)
    {
    }

    public override string Name
    {
      get { return "Diplomacy.SendAmbassadorAction"; }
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
      return new[] { "Politics", "Diplomacy", "Send Ambassador" };
    }

    public override VisibleValidity GetValidityExt(LazyText invalidReason)
    {
      return Game.Domains.Get<DiplomacyDom>().CanSendAmbassador(Actor, TargetHouse, invalidReason);
    }

    public override void Do()
    {
      // The send event receives the actor's house rather than the acting character.
      Game.Domains.Get<DiplomacyDom>().SendAmbassadorEvent.Do(Actor.House, TargetHouse);
    }
  }
}
