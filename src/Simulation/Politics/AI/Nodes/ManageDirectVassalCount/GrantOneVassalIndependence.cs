/*
 * AI selector that picks one house to release by granting it independence. It is considered only
 * when the next fixed vassal penalty exceeds 4 and the parent node reports no other way to reduce
 * direct vassals. GetElements yields the candidates: ruling houses of non-capital systems with at
 * most one owned or allied neighbour, and leading houses of other league factions that border
 * outsiders. Each candidate is bound as "TargetHouse" for the nested GrantSpecificHouse node,
 * which builds the action and scores it.
 */
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.AI.ActionTree;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.ProximitySys;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Kinship.AI;
using Telmetra.StarDynasties.Engine.Simulation.Military.AI;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Actions;
using Telmetra.StarDynasties.Engine.Simulation.Relationships.AI;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.AI.Nodes.ManageDirectVassalCount
{
  /// <summary>
  /// Evaluates each house in our faction, dependent or not and considers how drastic reducing the
  /// amount of direct vassals we have would be.
  /// 
  /// Cannot be used if <see cref="ConsiderReducingDirectVassals.CanCreateMoreVassals(Dictionary{string,object})"/>,
  /// <see cref="ConsiderReducingDirectVassals.CanGiftMoreSystems(Dictionary{string,object})"/> or
  /// <see cref="ConsiderReducingDirectVassals.CanReabsorbMoreVassals(Dictionary{string,object})"/> return true.
  /// 
  /// Can only be used if the next fixed penalty is greater than 4.
  /// 
  /// Dependent houses must border at most one system of our own faction or league; leading houses
  /// must border a faction outside our league.
  /// </summary>
  internal class GrantOneVassalIndependence : ForEachUtilitySelectorNode<House>
  {
    private PoliticsDom PoliticsDom;
    public GrantOneVassalIndependence(Game game, ConsiderReducingDirectVassals parent)
      : base(game, "TargetHouse",
             new GrantSpecificHouse(game))
    {
      PoliticsDom = Game.Domains.Get<PoliticsDom>();
      // The gate is open only if the parent says no vassals can be created, no systems gifted and
      // none reabsorbed, yet independence can still be granted, and the next fixed penalty is
      // above 4; && short-circuits, so later checks run only after earlier ones pass.
      Utility = new IfThenElse(c => !parent.CanCreateMoreVassals(c)
                                 && !parent.CanGiftMoreSystems(c)
                                 && !parent.CanReabsorbMoreVassals(c)
                                 && parent.CanGrantMoreIndependence(c)
                                 && PoliticsDom.VassalLimit.GetNextFixedPenalty(c.GetFaction("Actor")) > 4,
                               new ConstantValue(1));
    }

    protected override IEnumerable<House> GetElements(Dictionary<string, object> context)
    {
      // Dependent candidates are listed only when the non-capital systems outnumber the ideal
      // ruler count. Example: 7 systems leave 6, so the loop runs with an ideal of 5 but not with
      // 6.
      Faction actorFaction = context.GetFaction("Actor");
      // The league may be null; dependent houses are collected before that check, so a faction
      // without a league can still release system rulers.
      League actorLeague = actorFaction.GetLeague();

      //Dependent houses
      if (actorFaction.SystemList.Count - 1 > PoliticsDom.VassalLimit.GetIdealNumRulers(actorFaction))
        foreach (
          StarSystem element in actorFaction.SystemList.Where(s => !s.IsCapitalSystem()))
        {
          // The system's ruling house is yielded, so a house ruling several qualifying systems can
          // appear more than once.
          if (IsConnectedToAtMostOneOtherOwnedSystem(element))
            yield return element.RulingHouse;
        }

      // Without a league there are no leader houses, so the sequence ends after the dependent
      // ones.
      if (actorLeague == null) yield break;

      //Leader houses
      if (actorLeague.FactionList.Count - 1 > PoliticsDom.VassalLimit.GetIdealNumLeaders(actorFaction))
        foreach (Faction element in actorLeague.FactionList.Where(f => f != actorFaction))
        {
          // Reached only when the other league factions outnumber GetIdealNumLeaders for the actor
          // faction. A faction qualifies if any nearby faction is outside the actor's league or
          // has none.
          if (element.Get<FactionProximity>().NearbyFactionList.Any(f => f.League == null || f.League != actorLeague))
          yield return element.GetLeadingHouse();
        }
    }

    /// <summary>
    /// Counts neighbours owned by the same faction or, when the system has a league, in that
    /// league, and returns false as soon as a second one is found. Zero or one match gives true.
    /// Example: neighbours own, allied, foreign; the allied one is the second match, so false.
    /// </summary>
    private bool IsConnectedToAtMostOneOtherOwnedSystem(StarSystem starSystem)
    {
      League league = starSystem.GetLeague();
      bool foundOne = false;
      foreach (StarSystem nearby in starSystem.Get<StarProximity>().NearbySystemList)
      {
        if (nearby.Faction != starSystem.Faction
         && (league == null || league != nearby.GetLeague()))
          continue;

        if (foundOne) return false; //If there are two or more
        foundOne = true;
      }
      return true;
    }
    #region Nested type: GrantSpecificHouse

    /// <summary>
    /// Action leaf that builds a GrantIndependenceAction from the actor to the bound "TargetHouse".
    /// Its utility is the square of a product, so any factor of 0 rules the candidate out.
    /// </summary>
    private class GrantSpecificHouse : ActionNode
    {
      public GrantSpecificHouse(Game game)
        : base(game, c => new GrantIndependenceAction(game, c.GetCharacter("Actor"), c.GetHouse("TargetHouse")))
      {
        // Factors: mutual approval at -2, 0 and 2 maps to 2, 1 and 0; kinship at 0 and 0.85 maps
        // to 1 and 0.15. Ruling houses also take infrastructure at 1, 5 and 10 mapped to 1.5, 1
        // and 0.5, times step distance at 1, 4 and 8 mapped to 0, 1 and 2. Leading houses take the
        // strength ratio at 0, 0.5 and 1 mapped to 1, 0.5 and 1, times distance at 1, 6 and 12
        // mapped to 0, 1 and 2. Example: a candidate one step away scores 0.
        Utility = new Square(new Multiply(
          new ThreePointMapClamp(new AdjSumMutualApprovals(Game, "Actor", "TargetHouse"), -2, 0, 2, 2, 1, 0),
          new LinearMapClamp(new AdjKinshipFactor(Game, "Actor", "TargetHouse", false), 0, 0.85f, 1, 0.15f),
          new IfThenElse(c => !c.GetHouse("TargetHouse").IsLeading(),
              new Multiply("Ruling House",
                           new ThreePointMapClamp(new Simulation.EconomySys.AI.Calculations.InfrastructureLevelCalc(game, "TargetHouse"), 1, 5, 10, 1.5f, 1, 0.5f),
                           new ThreePointMapClamp(new StepDistanceCalc("TargetHouse", "Actor"), 1, 4, 8, 0, 1, 2)),
              new Multiply("Leading House",
                           new ThreePointMapClamp(new Divide(new DomainMilitaryStrength(Game, "TargetHouse"), new DomainMilitaryStrength(Game, "Actor")), 0, 0.5f, 1, 1, 0.5f, 1),
                           new ThreePointMapClamp(new StepDistanceCalc("TargetHouse", "Actor"), 1, 6, 12, 0, 1, 2)))));
      }
    }

    #endregion
  }
}
