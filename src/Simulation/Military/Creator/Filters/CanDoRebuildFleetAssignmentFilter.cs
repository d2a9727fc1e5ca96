using Telmetra.StarDynasties.Engine.Simulation.Military.Assignments;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.TaskAssignment;
using Telmetra.StarDynasties.Engine.Simulation.TaskAssignment.Creator.Filters;
using Telmetra.StarDynasties.Engine.Simulation.TaskAssignment.Creator.Effects;
using Telmetra.StarDynasties.Engine.Creator;
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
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

namespace Telmetra.StarDynasties.Engine.Simulation.Military.Creator.Filters;

/// <summary>
/// Story-editor filter that passes when a house can take the Rebuild Fleet task at a star system it
/// rules or overlords.
/// </summary>
class CanDoRebuildFleetAssignmentFilter : CanDoAssignmentFilter<RebuildFleetAssignmentFactory, StarSystem>
{
  private CoreDom CoreDom;

  /// <summary>
  /// Refreshes the cached CoreDom; it is null when no Game is attached.
  /// </summary>
  protected override void OnRefsUpdated()
  {
    base.OnRefsUpdated();
    CoreDom = Game?.Domains.Get<CoreDom>();
  }

  /// <summary>
  /// Same eligibility as Improve Defenses: a populated system ruled by this house or by one of its
  /// direct or indirect vassals.
  /// </summary>
  protected override Assignment GetValidAssignment(House house, StarSystem targetSystem)
  {
    if (targetSystem != null && targetSystem.IsPopulated())
    {
      // Direct rule short-circuits the traversal through the vassal chain.
      if (targetSystem.RulingHouse == house || CoreDom.Traversal.IsDirectOrIndirectMaster(house, targetSystem.RulingHouse))
      {
        return RebuildFleetAssignment.Get(Game, Factory, house, targetSystem);
      }
    }

    return null;
  }

  public override string GetDescriptionScript()
  {
    return "assignable to: Rebuild Fleet at " + TargetLink.GetDescriptionScript();
  }
}
