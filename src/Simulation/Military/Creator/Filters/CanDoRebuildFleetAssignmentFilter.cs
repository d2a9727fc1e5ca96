/*
 * Story filter that tests whether a house can be assigned to rebuild the fleet at a star system.
 * It accepts a populated system ruled by the house or by a house it is a direct or indirect master
 * of, the same rule as the rebuild effect and both defense classes. Otherwise null is returned.
 */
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
using Telmetra.StarDynasties.Engine.Simulation.Military;
using Telmetra.StarDynasties.Engine.Simulation.Politics;
using Telmetra.StarDynasties.Engine.Simulation.Traits;

namespace Telmetra.StarDynasties.Engine.Simulation.Military.Creator.Filters;

class CanDoRebuildFleetAssignmentFilter : CanDoAssignmentFilter<RebuildFleetAssignmentFactory, StarSystem>
{
  private CoreDom CoreDom;

  protected override void OnRefsUpdated()
  {
    base.OnRefsUpdated();
    // CoreDom stays null while no game is attached, and the mastery check below depends on it.
    CoreDom = Game?.Domains.Get<CoreDom>();
  }

  protected override Assignment GetValidAssignment(House house, StarSystem targetSystem)
  {
    if (targetSystem != null && targetSystem.IsPopulated())
    {
      // Self-rule is tested first, so the traversal runs only when another house rules the system.
      if (targetSystem.RulingHouse == house || CoreDom.Traversal.IsDirectOrIndirectMaster(house, targetSystem.RulingHouse))
      {
        return RebuildFleetAssignment.Get(Game, Factory, house, targetSystem);
      }
    }

    return null;
  }

  public override string GetDescriptionScript()
  {
    // Phrased as a predicate that follows the subject's own description.
    return "assignable to: Rebuild Fleet at " + TargetLink.GetDescriptionScript();
  }
}
