/*
 * Computes the median approval that a target character receives from a character's political base,
 * as a calculation node. The character, target, observer and excluded member are all read from
 * context keys. If no character key is given, "Actor" is used, and if no target key is given, it
 * falls back to the character key. GetName builds readable text describing the same query.
 */
#region Using Directives

using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Politics;
using Telmetra.StarDynasties.Engine.Text;

#endregion

namespace Telmetra.StarDynasties.Engine.Politics.AI
{
  class PoliticalApprovalHeuristic : CalculationNode
  {
    readonly string CharMKey;
    readonly string TargetCharMKey;
    readonly string ObserverMKey;
    readonly string ExcludeMKey;

    PoliticsDom Politics;
    public PoliticalApprovalHeuristic(Game game, string charMKey = null, string targetCharMKey = null, string observerMKey = null, string excludeMKey = null)
    {
      Politics = game.Domains.Get<PoliticsDom>();
      // A null charMKey becomes "Actor", and the target key then copies it, so by default the node
      // asks for a character's approval from its own base.
      CharMKey = charMKey == null ? "Actor" : charMKey;
      TargetCharMKey = targetCharMKey == null ? CharMKey : targetCharMKey;
      ObserverMKey = observerMKey;
      ExcludeMKey = excludeMKey;
    }

    public override LazyText GetName(Dictionary<string, object> context)
    {
      LazyText lt = LazyText.Get("Median approval of ", context.GetCharacter(TargetCharMKey), " from ");
      // When both keys match, the text says "their own" instead of naming the character again.
      if (TargetCharMKey == CharMKey)
      {
        lt.Append("their own");
      }
      else
      {
        lt.Append(context.GetCharacter(CharMKey), "'s");
      }

      lt.Append(" political base");
      if (ExcludeMKey != null)
      {
        lt.Append($" (excluding {ExcludeMKey})");
      }
      if (ObserverMKey != null)
      {
        lt.Append(", restricting base to members visible by ", context.GetCharacter(ObserverMKey));
      }

      return lt;
    }

    public override float GetValue(Dictionary<string, object> context)
    {
      Character actor = context.GetCharacter(CharMKey);
      Character targetCharacter = TargetCharMKey == null ? actor : context.GetCharacter(TargetCharMKey);
      // An observer or excluded member is only looked up when its key was given. Otherwise null is
      // passed on to the median query.
      Character observer = ObserverMKey == null ? null : context.GetCharacter(ObserverMKey);
      Character exclude = ExcludeMKey == null ? null : context.GetCharacter(ExcludeMKey);

      return Politics.PoliticalBase.GetMedianApprovalFromBaseOf(actor, targetCharacter, observer, exclude);
    }

  }
}
