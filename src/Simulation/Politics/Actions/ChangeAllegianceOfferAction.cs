/*
 * Action in which a ruler who is not a faction leader offers their house to a neighbouring
 * faction. Validity is a direct check on the actor and the target. The moral acts and the change
 * itself are handed to the politics domain's ChangeAllegiance component.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.ProximitySys;
using Telmetra.StarDynasties.Engine.Simulation.Morality;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Actions
{
  internal class ChangeAllegianceOfferAction : CharacterActionOnTargetFaction
  {
    public ChangeAllegianceOfferAction(Game game, Character actor, Faction targetFaction)
      : base(game, actor, targetFaction)
    {
    }

    public override string Name
    {
      get { return "Politics.ChangeAllegianceOfferAction"; }
    }

    public override Cost Cost
    {
      get { return Cost.AP_Medium; }
    }

    protected override Dictionary<string, object> GetTextParameterDictionary()
    {
      return base.GetTextParameterDictionary();
    }

    protected override bool IsValidSimple()
    {
      // All conditions must hold, and the null checks come before any member access. The target
      // must appear in the proximity list of the actor's own faction, so only bordering factions
      // can be chosen.
      return
        Actor != null
     && Actor.IsAlive()
     && Actor.IsCurrent()
     && Actor.IsRuler()
     && !Actor.IsLeader()
     && TargetFaction != null
     && TargetFaction.IsAlive()
     && Actor.GetFaction().Get<FactionProximity>().NearbyFactionList.Contains(TargetFaction);
    }

    public override IEnumerable<MoralAct> GetMoralActs()
    {
      // Moral acts come from the domain's changed-allegiance crime, computed from the actor, the
      // actor's legal leader and the target faction.
      return
        Game.Domains
            .Get<PoliticsDom>()
            .ChangeAllegiance
            .ChangedAllegianceCrime
            .GetMoralActs(Actor, Actor.GetLegalLeader(), TargetFaction);
    }

    public override void Do()
    {
      // The actor's house, not the actor or the whole faction, is passed to the domain together
      // with the target.
      Game.Domains.Get<PoliticsDom>().ChangeAllegiance.ChangeAllegianceOffer(Actor.House, TargetFaction);
    }
  }
}
