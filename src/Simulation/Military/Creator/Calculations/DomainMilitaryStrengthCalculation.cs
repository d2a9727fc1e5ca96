/*
 * Concrete aggregate strength calculation whose systems are the domain of a linked house, with the
 * option of leaving out one vassal. An archon counts every faction in its league, a faction leader
 * counts its faction's systems, and any other house counts only its home system. With no linked
 * house the set is empty, so the base calculation returns 0.
 */
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.Creator;
using Telmetra.StarDynasties.Engine.Creator.Story;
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

[UseReadableName("Heuristic - Domain Military Strength")]
class DomainMilitaryStrengthCalculation : AggregateMilitaryStrengthCalculation
{
  private readonly Link<House> HouseLink;
  private readonly Link<House> ExcludedHouseLink;

  public DomainMilitaryStrengthCalculation()
    : this(null)
  {
  }

  public DomainMilitaryStrengthCalculation(string name = null)
    : base(name)
  {
    HelpInfo = "Calculates the military strength of a house based on it's domain (i.e. \r\npersonal, star system, faction, or league)";
    AddFixedChild(HouseLink = new Link<House>());
    AddFixedChild(ExcludedHouseLink = new Link<House>("Excluded House", "Allows calculation of military strength without including a particular vassal", true));
  }

  #region Runtime

  protected override IEnumerable<StarSystem> GetSystems()
  {
    var house = HouseLink.Get();
    if (house == null)
      return Enumerable.Empty<StarSystem>();

    House excludeHouse = ExcludedHouseLink.Get();
    // In the league case, the excluded house's domain is compared with each faction. In the
    // faction case, each system's ruling house is compared with the excluded house directly.
    Entity excludeDomain = excludeHouse == null ? null : excludeHouse.GetDomain();

    if (house.IsLeading())
    {
      if (house.IsArchon())
        return house.GetLeague().FactionList.Where(f => f != excludeDomain).SelectMany(f => f.SystemList);
      else
        return house.GetFaction().SystemList.Where(s => s.RulingHouse != excludeHouse);
    }
    else
    {
      // A house that does not lead gets only its home system, and the exclusion is not applied to
      // it.
      return FrameworkExtensions.Yield(house.HomeSystem);
    }
  }
  #endregion

}
