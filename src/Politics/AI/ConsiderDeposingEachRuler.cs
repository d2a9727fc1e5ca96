/*
 * Makes an AI actor consider deposing each vassal legal ruler of the actor's faction. Each ruler
 * is placed under "TargetCharacter", and a probability node wraps an action that runs only if it
 * is possible. The context gets "FindBestClaimant" set to true before the loop. The utility tree
 * has the same shape as the leader version, a sum of mapped factors raised to ConstantValue(30),
 * but draws the moral-strength factor from the depose-ruler crime.
 */
#region Using Directives

using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.AI.ActionTree;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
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
  class ConsiderDeposingEachRuler : ForEachSequenceNode<Character>
  {
    public ConsiderDeposingEachRuler(Game game) : 
      base(game, new ConstantValue(1f), "TargetCharacter", new ProbabilityNode(game, new DeposeSpecificRuler(game)))
    {
    }

    public override void ModifyContext(Dictionary<string, object> context)
    {
      context["FindBestClaimant"] = true;
    }

    protected override IEnumerable<Character> GetElements(Dictionary<string, object> context)
    {
      // The actor's faction is read without a null check, unlike the leader version's league
      // check.
      return context.GetFaction("Actor").GetVassalLegalRulers();
    }


    class DeposeSpecificRuler : ActionIfPossibleNode
    {
      /// <summary>
      /// The action takes the actor and the "TargetCharacter" entry, read through GetStarSystem.
      /// </summary>
      public DeposeSpecificRuler(Game game) : base(game, c => new DeposeRulerAction(game, c.GetCharacter("Actor"), c.GetStarSystem("TargetCharacter")))
      {
        PoliticsDom politics = Game.Domains.Get<PoliticsDom>();

        // I don't like just outright calling the approval heuristic, but putting everything as context is silly
        Utility = new Heuristics.ProbFromMTTH(1.5f, 250,
          new Power(new Sum(
            new ThreePointMapClamp(new AdjSumMutualApprovals(Game, "Actor", "TargetCharacter"),            -2f, -0.75f, 2f, -1.25f, 0f, 2.75f),
            new LinearMapClamp(new AdjKinshipFactor(Game, "Actor", "TargetCharacter"),                     0f, 0.85f, 0f, 1f),
            new ThreePointMapClamp(new FactorPoliticalComfortHeuristic(Game, new AdjMoralStrength(Game, politics.DeposeRuler.DeposedRulerCrime, "Actor", "TargetCharacter")),
              -11f, -1f, 0f, 6f, 1f, 0f),
            new ThreePointMapClamp(new FactorPoliticalComfortHeuristic(Game, new AdjChargedAgainst(Game, "Actor", "TargetCharacter")),
              -11f, -1f, 0f, -4.5f, -0.75f, 0f),
            new LinearMap(new HasTrait<Cowardly>(Game, "Actor"),                                           -1f, 1f, -0.25f, 0.25f),
            new LinearMap(new HasTrait<Kind>(Game, "Actor"),                                               -1f, 1f, -0.25f, 0.25f),
            new PoliticalApprovalHeuristic(Game, "Actor", "TargetCharacter")
          ), new ConstantValue(30)));
      }
    }
  }
}
