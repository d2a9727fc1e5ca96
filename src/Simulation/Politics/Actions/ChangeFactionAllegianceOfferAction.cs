/*
 * Action by which a character offers to place their whole faction under a target faction.
 * Validity, moral acts and the change are all delegated to the politics domain's
 * ChangeFactionAllegiance component. This class adds a medium action-point cost and files the
 * action under Politics > External.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Simulation.Morality;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Actions
{
  internal class ChangeFactionAllegianceOfferAction : CharacterActionOnTargetFaction
  {
    public ChangeFactionAllegianceOfferAction(Game game, Character actor, Faction targetFaction)
      : base(game, actor, targetFaction)
    {
    }

    public override string Name
    {
      get { return "Politics.ChangeFactionAllegianceOfferAction"; }
    }

    public override Cost Cost
    {
      get { return Cost.AP_Medium; }
    }

    public override string[] GetHierarchy()
    {
      return new[] { "Politics", "External" };
    }

    public override VisibleValidity GetValidityExt(LazyText invalidReason)
    {
      // Validity comes wholly from the domain, with invalidReason passed through.
      return Game.Domains.Get<PoliticsDom>().ChangeFactionAllegiance.CanOfferChangeAllegiance(Actor, TargetFaction, invalidReason);
    }

    public override IEnumerable<MoralAct> GetMoralActs()
    {
      // Moral acts are computed from the actor, the actor's legal archon and the target faction.
      return
        Game.Domains
            .Get<PoliticsDom>()
            .ChangeFactionAllegiance
            .ChangedAllegianceCrime
            .GetMoralActs(Actor, Actor.GetLegalArchon(), TargetFaction);
    }

    public override void Do()
    {
      // Passes the actor's faction, not the actor's house, so this offer concerns the faction as a
      // whole.
      Game.Domains.Get<PoliticsDom>().ChangeFactionAllegiance
          .ChangeAllegianceOffer(Actor.GetFaction(), TargetFaction);
    }
  }
}
