/*
 * AI decision nodes for whether a character reveals the secrets it knows. Each variant runs the
 * same per-secret loop, and they differ only in how the loop is gated. The non-ruler variant wraps
 * the loop in a probability node with a one-year mean time to happen. The ruler variant gives the
 * loop a constant utility of 1. For each revealable known secret, the loop stores the secret's
 * perpetrators in the context. It then weighs revealing it by the actor's approval of and kinship
 * to those perpetrators, and by whether the actor or the actor's master is among them.
 */
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.AI.ActionTree;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Hubris.AI;
using Telmetra.StarDynasties.Engine.Simulation.Kinship.AI;
using Telmetra.StarDynasties.Engine.Simulation.Relationships.AI;

namespace Telmetra.StarDynasties.Engine.SecuritySys
{
  class ConsiderRevealingSecretsNonRuler : ProbabilityNode
  {
    /// <summary>
    /// The inner loop gets a utility from a one-year mean time to happen, and the outer probability
    /// node decides whether the loop runs at all.
    /// </summary>
    public ConsiderRevealingSecretsNonRuler(Game game)
      : base(game, new ConsiderRevealingEachSecret(game, new Heuristics.ProbFromMTTH(TimeDom.YearsToTicks(1f))))
    {
    }
  }

  class ConsiderRevealingSecretsRuler : ConsiderRevealingEachSecret
  {
    /// <summary>
    /// A constant utility of 1 lets a ruler's loop run on every evaluation, with no yearly gate.
    /// </summary>
    public ConsiderRevealingSecretsRuler(Game game)
      : base(game, new ConstantValue(1f))
    {
    }
  }


  class ConsiderRevealingEachSecret : ForEachSequenceNode<Secret>
  {
    public ConsiderRevealingEachSecret(Game game, ICalculationNode utility)
      : base(game, utility, "Secret",
        new ProbabilityNode(game, new RevealSpecificSecret(game))
      )
    {
    }
    protected override IEnumerable<Secret> GetElements(Dictionary<string, object> context)
    {
      // Only secrets the actor already knows and that are flagged revealable are walked, so an
      // actor with no known secrets yields an empty loop.
      return context.GetCharacter("Actor").Get<CharacterSecrets>().KnownSecretList.Where(s => s.IsRevealable);
    }
    protected override void ModifyContext(Dictionary<string, object> context, Secret element)
    {
      // The utility nodes in RevealSpecificSecret read the secret's perpetrators from this key, so
      // it must be set before they run.
      context["Perpetrators"] = element.PerpetratorList;
    }


    class RevealSpecificSecret : ActionIfPossibleNode
    {
      public RevealSpecificSecret(Game game)
        : base(game, c => new RevealSecretAction(game, c.GetCharacter("Actor"), (Secret)c["Secret"]))
      {
        var coreDom = Game.Domains.Get<global::Telmetra.StarDynasties.Engine.Simulation.Core.CoreDom>();
        // The argument lists read as four approval inputs followed by four outputs. Approval of -1
        // maps to -3, -0.5 to -1, 0 to 0, and 1 to 2, so disliked perpetrators push strongly
        // toward revealing. Kinship from 0 to 0.85 maps onto 0 to 1.
        this.Utility = new MostlyDeterministic(
          new ConstantValue(1.25f),
          new FourPointMap(
            new AdjAvgApprovalTo(game, "Actor", "Perpetrators")
            , -1.0f, -0.5f, 0f, 1f,
            -3.0f, -1.0f, 0f, 2.0f
          ),
          new LinearMap(new AdjSumKinshipFactor(game,"Actor","Perpetrators"), 0f,0.85f, 0f,1f), 
          new IfThenElse(
            c =>
            {
              var actor = c.GetCharacter("Actor");
              // The actor counts as a perpetrator only if it is the same object in the list;
              // ReferenceEquals ignores any equality override.
              return (c["Perpetrators"] as IEnumerable<Character>).Any(p => ReferenceEquals(p, actor));
            },
            new ConstantValue("I am one of the perpetrators", 1.0f)
          ),
          new IfThenElse(
            c =>
            {
              var actor = c.GetCharacter("Actor");
              var perps = c["Perpetrators"] as IEnumerable<Character>;
              // A null or wrong-typed perpetrator value yields false here, and no master test is
              // made.
              return (perps != null && perps.Any(p => coreDom.Traversal.IsMaster(p, actor)));
            },
            new LinearMap("My master is one of the perpetrators", new RubberbandCalc(this.Game, "Actor"), 0f, 1f, 1f, 0.5f)
          )
        );
      }
    }
  }
}
