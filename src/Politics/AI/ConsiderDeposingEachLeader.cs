/*
 * Makes an AI actor consider deposing the legal leader of each faction in the actor's league. The
 * node iterates those leaders under the key "TargetCharacter" and, for each one, passes a
 * probability node an action that is only taken if it is possible. Before the loop runs, the
 * context gets "FindBestClaimant" set to true. The action's utility converts mean-time-to-happen
 * into a probability. That value comes from a sum of mapped factors raised to ConstantValue(30):
 * mutual approval, kinship, comfort-scaled moral strength of the crime, comfort-scaled charges,
 * Cowardly and Kind traits, and the actor's political approval.
 */
#region Using Directives

using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.AI.ActionTree;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.Data;
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Kinship.AI;
using Telmetra.StarDynasties.Engine.Simulation.Morality;
using Telmetra.StarDynasties.Engine.Simulation.Morality.AI;
using Telmetra.StarDynasties.Engine.Simulation.Morality.Charging;
using Telmetra.StarDynasties.Engine.Simulation.Morality.Charging.AI;
using Telmetra.StarDynasties.Engine.Simulation.Politics;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Actions;
using Telmetra.StarDynasties.Engine.Simulation.Relationships.AI;
using Telmetra.StarDynasties.Engine.Simulation.Traits.AI;
using Telmetra.StarDynasties.Engine.Simulation.Traits.Core;

#endregion

namespace Telmetra.StarDynasties.Engine.Politics.AI
{
  class ConsiderDeposingEachLeader : ForEachSequenceNode<Character>
  {
    /// <summary>
    /// Only the then-branch is given: it yields 1 when the actor is an Archon.
    /// </summary>
    public ConsiderDeposingEachLeader(Game game) :
      base(game, new IfThenElse(c => c.GetCharacter("Actor").IsArchon(), new ConstantValue(1f)), "TargetCharacter", new ProbabilityNode(game, new DeposeSpecificLeader(game)))
    {
    }

    public override void ModifyContext(Dictionary<string, object> context)
    {
      context["FindBestClaimant"] = true;
    }

    protected override IEnumerable<Character> GetElements(Dictionary<string, object> context)
    {
      // An actor with no league has no targets, so the loop body never runs.
      League league = context.GetLeague("Actor");
      if (league == null)
      {
        return Enumerable.Empty<Character>();
      }
      return league.FactionList.Select(f => f.GetLegalLeader());
    }


    class DeposeSpecificLeader : ActionIfPossibleNode
    {
      /// <summary>
      /// The DeposeLeaderAction takes the actor and the entry stored under "TargetCharacter", read
      /// through GetFaction.
      /// </summary>
      public DeposeSpecificLeader(Game game) : base(game, c => new DeposeLeaderAction(game, c.GetCharacter("Actor"), c.GetFaction("TargetCharacter")))
      {
        PoliticsDom politics = Game.Domains.Get<PoliticsDom>();

        // I don't like just outright calling the approval heuristic, but putting everything as context is silly
        Utility = new Heuristics.ProbFromMTTH(1.5f, 250,
          new Power(new Sum(
            new ThreePointMapClamp(new AdjSumMutualApprovals(Game, "Actor", "TargetCharacter"),            -2f, -0.75f, 2f, -1.25f, 0f, 2.75f),
            new LinearMapClamp(new AdjKinshipFactor(Game, "Actor", "TargetCharacter"),                     0f, 0.85f, 0f, 1f),
            new ThreePointMapClamp(new FactorPoliticalComfortHeuristic(Game, new AdjMoralStrength(Game, politics.DeposeLeader.DeposedLeaderCrime, "Actor", "TargetCharacter")), 
              -11f, -1f, 0f, 6f, 1f, 0f),
            new ThreePointMapClamp(new FactorPoliticalComfortHeuristic(Game, new AdjChargedAgainst(Game, "Actor", "TargetCharacter")), 
              -11f, -1f, 0f,  -4.5f, -0.75f, 0f),
            new LinearMap(new HasTrait<Cowardly>(Game, "Actor"),                                           -1f, 1f, -0.25f, 0.25f),
            new LinearMap(new HasTrait<Kind>(Game, "Actor"),                                               -1f, 1f, -0.25f, 0.25f),
            new PoliticalApprovalHeuristic(Game, "Actor", "TargetCharacter")
          ), new ConstantValue(30)));
      }
    }
  }
}
