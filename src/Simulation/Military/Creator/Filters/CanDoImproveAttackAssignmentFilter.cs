/*
 * Story filter that tests whether a house can be assigned to plan an attack on a star system. It
 * reverses the domain test of the hiding and shipbuilding filters, so only populated systems
 * outside the house's domain produce an assignment. It mirrors the corresponding effect.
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

class CanDoImproveAttackAssignmentFilter : CanDoAssignmentFilter<ImproveAttackAssignmentFactory, StarSystem>
{
  private CoreDom CoreDom;

  protected override void OnRefsUpdated()
  {
    base.OnRefsUpdated();
    // CoreDom stays null while no game is attached, and the domain test below depends on it.
    CoreDom = Game?.Domains.Get<CoreDom>();
  }

  /// <summary>
  /// The domain test here uses the assigned house: any populated system outside that house's
  /// domain qualifies.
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

  public override string GetDescriptionScript()
  {
    // Phrased as a predicate that follows the subject's own description.
    return "assignable to: Plan Attack on " + TargetLink.GetDescriptionScript();
  }
}
