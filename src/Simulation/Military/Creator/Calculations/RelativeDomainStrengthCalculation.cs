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
using Telmetra.StarDynasties.Engine.Simulation.Dominion;
using Telmetra.StarDynasties.Engine.Simulation.Effects;
using Telmetra.StarDynasties.Engine.Simulation.Finance;
using Telmetra.StarDynasties.Engine.Simulation.Military;
using Telmetra.StarDynasties.Engine.Simulation.Ownership;
using Telmetra.StarDynasties.Engine.Simulation.Parties;
using Telmetra.StarDynasties.Engine.Simulation.Planets;
using Telmetra.StarDynasties.Engine.Simulation.Politics;
using Telmetra.StarDynasties.Engine.Simulation.Reform;
using Telmetra.StarDynasties.Engine.Simulation.Required;
using Telmetra.StarDynasties.Engine.Simulation.Situation;
using Telmetra.StarDynasties.Engine.Simulation.Succession;
using Telmetra.StarDynasties.Engine.Simulation.Technologies;
using Telmetra.StarDynasties.Engine.Simulation.Traits;
using Telmetra.StarDynasties.Engine.Simulation.Victory;
using Telmetra.StarDynasties.Engine.Simulation.WorldEvents;
using Telmetra.StarDynasties.Engine.Simulation.Wealth;
using Telmetra.StarDynasties.Engine.Simulation.Pregnancy;
using Telmetra.StarDynasties.Engine.Simulation.Names;
using Telmetra.StarDynasties.Engine.Simulation.Mourning;
using Telmetra.StarDynasties.Engine.Simulation.Education;
using Telmetra.StarDynasties.Engine.Simulation.Retirement;
using Telmetra.StarDynasties.Engine.Simulation.Lifespan;
using Telmetra.StarDynasties.Engine.Simulation.Jobs;
using Telmetra.StarDynasties.Engine.Simulation.Planets.Morale;
using Telmetra.StarDynasties.Engine.Simulation.Planets.Revolution;
using Telmetra.StarDynasties.Engine.Simulation.Planets.ProfessionFunctions;
using Telmetra.StarDynasties.Engine.Simulation.Rights;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Simulation.Military.Creator.Calculations;

/// <summary>
/// Ratio of the first house's domain strength to the sum of both houses' strengths, in 0..1.
/// </summary>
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

    // Both zero would divide 0 by 0, so an even 0.5 is returned. Example: 30 and 10 give 0.75.
    if (first == 0 && second == 0)
      return 0.5f;
    return first / (first + second);
  }
  #endregion

}
