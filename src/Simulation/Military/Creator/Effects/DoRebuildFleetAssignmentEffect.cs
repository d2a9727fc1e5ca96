/*
 * Story effect that assigns a house to rebuild the fleet at a star system. The system must be
 * populated and ruled by the house or by a house it is a direct or indirect master of. The
 * improve-defense effect and the matching rebuild filter use the same rule.
 */
using Telmetra.StarDynasties.Engine.Simulation.Military.Assignments;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.TaskAssignment;
using Telmetra.StarDynasties.Engine.Simulation.TaskAssignment.Creator.Filters;
using Telmetra.StarDynasties.Engine.Simulation.TaskAssignment.Creator.Effects;
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.Creator;
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Simulation.Diplomacy;
using Telmetra.StarDynasties.Engine.Simulation.Military;
using Telmetra.StarDynasties.Engine.Simulation.Politics;
using Telmetra.StarDynasties.Engine.Simulation.Traits;

namespace Telmetra.StarDynasties.Engine.Simulation.Military.Creator.Effects;

class DoRebuildFleetAssignmentEffect : DoAssignmentEffect<RebuildFleetAssignmentFactory, StarSystem>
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
      // Self-rule is tested first, so the traversal runs only when the ruler is a different house.
      if (targetSystem.RulingHouse == house || CoreDom.Traversal.IsDirectOrIndirectMaster(house, targetSystem.RulingHouse))
      {
        return RebuildFleetAssignment.Get(Game, Factory, house, targetSystem);
      }
    }

    return null;
  }

  protected override string GetDescriptionScriptValidated()
  {
    // Builds the effect's description from the assignee and target link scripts.
    return AssigneeLink.GetDescriptionScript() + " is assigned to: Rebuild Fleet at " + TargetLink.GetDescriptionScript();
  }
}
