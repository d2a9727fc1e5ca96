/*
 * Action by which a character asks the ruling house of a target star system to switch that system
 * to the actor's faction. Validity, moral acts and the change itself all go through the politics
 * domain's ChangeAllegiance component. This class adds a fixed action-point cost, a
 * Politics/External hierarchy and suggested info entries. It also adds a claim suffix to its text
 * when the actor's faction holds a claim on the system.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Claims;
using Telmetra.StarDynasties.Engine.Simulation.Claims;
using Telmetra.StarDynasties.Engine.Simulation.Claims.Components;
using Telmetra.StarDynasties.Engine.Simulation.Core.Panels;
using Telmetra.StarDynasties.Engine.Simulation.Morality;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Actions
{
  /// <summary>
  /// Changes allegiance of a system to a different faction. Affected by claims.
  /// </summary>
  internal class ChangeAllegianceRequestAction : CharacterActionOnTargetSystem
  {
    /// <summary>
    /// Static, so the cost can be read without an instance; the Cost property returns this same
    /// value.
    /// </summary>
    public static readonly Cost FixedCost = Cost.AP_Medium;

    public ChangeAllegianceRequestAction(Game game, Character actor, StarSystem targetSystem)
      : base(game, actor, targetSystem)
    {
    }

    public override string Name
    {
      get { return "Politics.ChangeAllegianceRequestAction"; }
    }

    public override Cost Cost
    {
      get { return FixedCost; }
    }

    public override string[] GetHierarchy()
    {
      return new[] { "Politics", "External" };
    }

    public override VisibleValidity GetValidityExt(LazyText invalidReason)
    {
      // Validity is delegated entirely to the domain, with invalidReason passed along.
      return Game.Domains.Get<PoliticsDom>().ChangeAllegiance.CanRequestChangeAllegiance(Actor, TargetSystem, invalidReason);
    }

    public override IEnumerable<SuggestedInfo> GetSuggestedInfo()
    {
      List<SuggestedInfo> returnList = new List<SuggestedInfo>();
      // The system is suggested with an empty panel-type list, while the actor's faction is paired
      // with RulersPanel.
      returnList.Add(new SuggestedInfo(TargetSystem, new System.Type[0]));
      returnList.Add(new SuggestedInfo(Actor.GetFaction(), typeof(RulersPanel)));
      return returnList;
    }

    public override IEnumerable<MoralAct> GetMoralActs()
    {
      // Uses the accepted-allegiance crime, computed from the actor, the system's current leader
      // and the system itself.
      return
        Game.Domains
            .Get<PoliticsDom>()
            .ChangeAllegiance
            .ChangedAllegianceAcceptedCrime
            .GetMoralActs(Actor, TargetSystem.GetCurrentLeader(), TargetSystem);
    }

    protected override Dictionary<string, object> GetTextParameterDictionary()
    {
      Dictionary<string, object> dictionary = base.GetTextParameterDictionary();
      // Only the claim that owns this system is looked up; with none, the PressedClaims entry is
      // left out of the dictionary.
      Claim claim = Actor.GetFaction().Get<FactionClaims>().GetOwningClaim(TargetSystem);
      if (claim != null) dictionary["PressedClaims"] = new ClaimSuffix(claim);
      return dictionary;
    }

    public override void Do()
    {
      // Passes the system's ruling house and the actor's faction; TargetSystem itself is not
      // handed over.
      Game.Domains.Get<PoliticsDom>().ChangeAllegiance
          .ChangeAllegianceRequest(TargetSystem.RulingHouse, Actor.GetFaction());
    }
  }
}
