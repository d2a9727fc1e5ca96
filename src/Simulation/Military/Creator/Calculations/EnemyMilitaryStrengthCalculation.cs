/*
 * Concrete aggregate strength calculation whose systems belong to a linked faction's enemies, as
 * reported by that faction's war component. A checkbox narrows the enemies to the factions that
 * can attack this one, instead of every faction considered at war with it. A master faction
 * contributes the systems of its whole league, and other factions contribute their own systems.
 * Distinct removes systems reached through more than one enemy, so none is counted twice.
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
using Telmetra.StarDynasties.Engine.Simulation.Politics.Wars.Components;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Simulation.Military.Creator.Calculations;

[UseReadableName("Heuristic - Enemy Military Strength")]
class EnemyMilitaryStrengthCalculation : AggregateMilitaryStrengthCalculation
{
  private readonly Link<Faction> FactionLink;
  private readonly StoryBoolNode OnlyNearbyEnemies;

  public EnemyMilitaryStrengthCalculation()
    : this(null)
  {
  }

  public EnemyMilitaryStrengthCalculation(string name = null)
    : base(name)
  {
    HelpInfo = "Calculates the military strength of a faction's enemies.";
    AddFixedChild(FactionLink = new Link<Faction>());
    AddFixedChild(OnlyNearbyEnemies = new StoryBoolNode("Only Nearby Enemies", "If true, excludes any enemies that cannot directly attack the faction or it's vassals"));
  }

  #region Runtime

  protected override IEnumerable<StarSystem> GetSystems()
  {
    Faction faction = FactionLink.Get();
    if (faction == null)
      return MemoryHelper.EmptyList<StarSystem>();

    // Both branches project systems the same way and differ only in which enemy factions they
    // start from.
    if (OnlyNearbyEnemies.IsChecked)
      return faction.Get<FactionWars>().GetFactionsThatCanAttackThis().SelectMany(f => f.IsMasterFaction() ? f.League.GetSystems() : f.SystemList).Distinct();
    else
      return faction.Get<FactionWars>().GetFactionsConsideredAtWarWith().SelectMany(f => f.IsMasterFaction() ? f.League.GetSystems() : f.SystemList).Distinct();
  }
  #endregion

}
