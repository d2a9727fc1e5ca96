/*
 * Story filter that tests whether a house can be assigned to hide fleet movements in a star
 * system. A populated system inside the house's domain yields an assignment, and anything else
 * yields null. These are the same checks the matching effect uses.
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

class CanDoHideFleetAssignmentFilter : CanDoAssignmentFilter<HideFleetAssignmentFactory, StarSystem>
{
  private CoreDom CoreDom;

  protected override void OnRefsUpdated()
  {
    base.OnRefsUpdated();
    // CoreDom stays null while no game is attached, and the domain test below depends on it.
    CoreDom = Game?.Domains.Get<CoreDom>();
  }

  protected override Assignment GetValidAssignment(House house, StarSystem targetSystem)
  {
    // A null target fails the first condition, so none of the later calls run on it.
    if (targetSystem != null && targetSystem.IsPopulated() && CoreDom.Traversal.IsMemberOfDomainOf(house, targetSystem))
    {
      return HideFleetAssignment.Get(Game, Factory, house, targetSystem);
    }

    return null;
  }

  public override string GetDescriptionScript()
  {
    // Phrased as a predicate that follows the subject's own description.
    return  "assignable to: Hide Fleet Movements in " + TargetLink.GetDescriptionScript();
  }
}
