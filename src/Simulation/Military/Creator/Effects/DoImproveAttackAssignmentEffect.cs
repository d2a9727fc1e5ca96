/*
 * Story effect that assigns a house to plan an attack on a star system. It uses the domain test of
 * the hiding and shipbuilding effects in reverse: a populated system outside the house's domain
 * qualifies, so systems in the house's own domain are rejected. Otherwise null is returned.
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

class DoImproveAttackAssignmentEffect : DoAssignmentEffect<ImproveAttackAssignmentFactory, StarSystem>
{
  private CoreDom CoreDom;

  protected override void OnRefsUpdated()
  {
    base.OnRefsUpdated();
    // CoreDom stays null while no game is attached, and the domain test below depends on it being
    // set.
    CoreDom = Game?.Domains.Get<CoreDom>();
  }

  /// <summary>
  /// As in the matching filter, the target must lie outside the assigned house's domain.
  /// </summary>
  protected override Assignment GetValidAssignment(House house, StarSystem targetSystem)
  {
    // The assigned house is used for the domain test.
    if (targetSystem != null && targetSystem.IsPopulated() && !CoreDom.Traversal.IsMemberOfDomainOf(house, targetSystem))
    {
      // The factory lookup receives the same house and target that passed the check.
      return ImproveAttackAssignment.Get(Game, Factory, house, targetSystem);
    }

    return null;
  }

  protected override string GetDescriptionScriptValidated()
  {
    // Builds the effect's description from the assignee and target link scripts.
    return AssigneeLink.GetDescriptionScript() + " is assigned to: Plan Attack on " + TargetLink.GetDescriptionScript();
  }
}
