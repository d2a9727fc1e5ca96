/*
 * Story calculation that compares two houses' domain military strength as a share from 0 to 1. It
 * owns two domain strength children, labelled first house and second house, and divides the first
 * value by the sum of both. Each child is configured on its own, including its own exclusion and
 * strength options.
 */
using System.Linq;
using Telmetra.StarDynasties.Engine.Creator;
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Creator.Story.Calculation;
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.Data;
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Simulation.Diplomacy;
using Telmetra.StarDynasties.Engine.Simulation.Military;
using Telmetra.StarDynasties.Engine.Simulation.Politics;
using Telmetra.StarDynasties.Engine.Simulation.Traits;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Simulation.Military.Creator.Calculations;

[UseReadableName("Heuristic - Domain Military Strength Relative")]
class RelativeDomainStrengthCalculation : StoryParentCalcNode
{
  private readonly DomainMilitaryStrengthCalculation FirstHouseStrength;
  private readonly DomainMilitaryStrengthCalculation SecondHouseStrength;

  public RelativeDomainStrengthCalculation()
  {
    HelpInfo = "The relative military strength of the first house to the second house (based\r\non their respective domains).  Result is a value from 0..1 where 0 is relatively\r\npowerless, and 1 is relatively dominant";
    AddFixedChild(FirstHouseStrength = new DomainMilitaryStrengthCalculation("First House"));
    AddFixedChild(SecondHouseStrength = new DomainMilitaryStrengthCalculation("Second House"));
  }

  #region Runtime & Config

  public override float GetValue()
  {
    var first = FirstHouseStrength.GetValue();
    var second = SecondHouseStrength.GetValue();

    // Two zeros would divide by zero, so the pair is treated as evenly matched at 0.5.
    if (first == 0 && second == 0)
      return 0.5f;
    // First 300 and second 100 give 300 / 400 = 0.75. First 0 against any positive second gives 0.
    return first / (first + second);
  }
  #endregion

}
