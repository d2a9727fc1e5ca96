/*
 * Scales a base calculation by a factor taken from the political approval of a character's own
 * base. The approval is mapped through three comfort points to three impacts, and the result is
 * multiplied by the wrapped node's value. GetValue only evaluates that product. Calculate performs
 * the same scaling on plain floats.
 */
#region Using Directives

using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Morality;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Utility;

#endregion

namespace Telmetra.StarDynasties.Engine.Politics.AI
{
  class FactorPoliticalComfortHeuristic : CalculationNode
  {
    public const float MinComfortDefault  = -0.2f;
    public const float MidComfortDefault  =  0.2f;
    public const float MaxComfortDefault  =  0.6f;

    public const float ImpactAtMinDefault = 3f;
    public const float ImpactAtMidDefault = 1f;
    public const float ImpactAtMaxDefault = 0.25f;

    public FactorPoliticalComfortHeuristic(Game game, ICalculationNode baseCalculation, string charMKey = null, string excludeMKey = null, float minComfort = MinComfortDefault, float midComfort = MidComfortDefault, float maxComfort = MaxComfortDefault, float impactAtMin = ImpactAtMinDefault, float impactAtMid = ImpactAtMidDefault, float impactAtMax = ImpactAtMaxDefault) : base()
    {
      // With the defaults, approval of -0.2, 0.2 and 0.6 maps to 3, 1 and 0.25. For example, 0,
      // halfway between the first two points, gives 2, so a base value of -1 becomes -2. The
      // approval node gets only charMKey and excludeMKey, so it measures the character's own base.
      BaseCalculation = new Multiply(new ThreePointMapClamp(new PoliticalApprovalHeuristic(game, charMKey, excludeMKey: excludeMKey), minComfort, midComfort, maxComfort, impactAtMin, impactAtMid, impactAtMax), baseCalculation);
    }


    public static float Calculate(float baseValue, float politicalApproval, float minComfort = MinComfortDefault, float midComfort = MidComfortDefault, float maxComfort = MaxComfortDefault, float impactAtMin = ImpactAtMinDefault, float impactAtMid = ImpactAtMidDefault, float impactAtMax = ImpactAtMaxDefault)
    {
      // This mirrors the node built in the constructor, for callers that already have both
      // numbers.
      return baseValue * ExtraMath.LinearMapClamp(politicalApproval, minComfort, midComfort, maxComfort, impactAtMin, impactAtMid, impactAtMax);
    }

    public override float GetValue(Dictionary<string, object> context)
    {
      return BaseCalculation.GetValue(context);
    }
  }
}
