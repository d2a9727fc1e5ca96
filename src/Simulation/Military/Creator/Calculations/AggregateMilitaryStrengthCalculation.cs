/*
 * Abstract story calculation that adds up the military strength of the ruling houses of a set of
 * star systems, where a subclass supplies the set. Two fixed boolean children choose the method.
 * One switches to a mid-term figure that blends current and maximum strength. The other chooses
 * between a plain sum and a layered sum with diminishing returns. The military domain is fetched
 * when references update and supplies every strength, bonus and decay value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Creator.Story.Calculation;
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Utility;
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Creator;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Simulation.Diplomacy;
using Telmetra.StarDynasties.Engine.Simulation.Military;
using Telmetra.StarDynasties.Engine.Simulation.Politics;
using Telmetra.StarDynasties.Engine.Simulation.Traits;

namespace Telmetra.StarDynasties.Engine.Simulation.Military.Creator.Calculations;

abstract class AggregateMilitaryStrengthCalculation : StoryParentCalcNode
{
  private MilitaryDom MilitaryDom;
  private readonly StoryBoolNode UseMidStrength;
  private readonly StoryBoolNode UseLinearSum;

  public AggregateMilitaryStrengthCalculation(string name = null)
    : base(name)
  {
    AddFixedChild(UseMidStrength = new StoryBoolNode("Use Mid Strength", "If set, heuristic is based on expected strength in the mid-term, and is \r\nless effected by a short term drop in military", value: true));
    AddFixedChild(UseLinearSum = new StoryBoolNode("Use Linear Sum", "If set, heuristic is based on a simple sum of personal + vassal militaries.\r\nWhen unset, heuristic uses diminishing returns on the value, better \r\nreflecting uncertainty and local unavailability."));
  }

  #region Runtime

  protected override void OnRefsUpdated()
  {
    MilitaryDom = Game == null ? null : Game.Domains.Get<MilitaryDom>();
  }

  public override float GetValue()
  {
    return GetStrength(GetSystems());
  }

  protected float GetStrength(IEnumerable<StarSystem> systems)
  {
    return UseLinearSum.IsChecked ? systems.Sum(s => GetMilitaryStrength(s.RulingHouse)) : GetNonLinearStrength(systems);
  }

  protected abstract IEnumerable<StarSystem> GetSystems();

  private float GetMilitaryStrength(House house)
  {
    // Mid strength applies only to ruling houses. Current 100 and max 200 give 100 * 0.5 + 200 =
    // 250, and an ability bonus of 0.1 then makes it 275.
    return UseMidStrength.IsChecked && house.IsRuling() ? (MilitaryDom.GetStrength(house).Total * 0.5f + MilitaryDom.GetMaxStrength(house).Total) * (1 + MilitaryDom.GetStrengthBonusFromMilAbility(house)) : MilitaryDom.GetStrength(house).Total * (1 + MilitaryDom.GetStrengthBonusFromMilAbility(house));
  }

  public float GetNonLinearStrength(IEnumerable<StarSystem> starSystems)
  {
    float expectedSpreadPerLayer = 2;

    int count = starSystems.Count();
    // An empty set returns 0 here, which also keeps Average from running on no elements.
    if (count == 0)
      return 0;

    float averageHeld = starSystems.Select(s => GetMilitaryStrength(s.RulingHouse)).Average();
    float result = 0;

    float held = 0;
    float spreadSum = 1;
    float disruptionFactor = 1f;

    bool first = true;

    // Layers double in size and each loses a further decay per hop. With 5 systems, average 10 and
    // decay 0.5, layer one adds 10, layer two adds 10 * 0.5 * 2 = 10, and layer three can hold 4
    // but only 2 systems remain, so it adds 10 * 0.25 * 2 = 5, for a total of 25.
    while (held < count)
    {
      if (first)
        first = false;
      else
      {
        disruptionFactor *= MilitaryDom.MilitaryDecayPerHop;
        spreadSum *= expectedSpreadPerLayer;
      }

      result += (averageHeld * disruptionFactor) * Math.Min(count - held, spreadSum);
      held += spreadSum;
    }

    return result;
  }
  #endregion
}
