/*
 * Story effect that assigns a house to hide fleet movements in a star system. An assignment is
 * created only for a populated system inside the house's domain, which is the same test the
 * matching can-do filter uses. Otherwise null is returned.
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

class DoHideFleetAssignmentEffect : DoAssignmentEffect<HideFleetAssignmentFactory, StarSystem>
{
  private CoreDom CoreDom;

  protected override void OnRefsUpdated()
  {
    base.OnRefsUpdated();
    CoreDom = Game?.Domains.Get<CoreDom>();
  }

  protected override Assignment GetValidAssignment(House house, StarSystem targetSystem)
  {
    // The null check runs before IsPopulated and the domain test. CoreDom must already be set by
    // OnRefsUpdated for the domain test to run.
    if (targetSystem != null && targetSystem.IsPopulated() && CoreDom.Traversal.IsMemberOfDomainOf(house, targetSystem))
    {
      return HideFleetAssignment.Get(Game, Factory, house, targetSystem);
    }

    return null;
  }

  protected override string GetDescriptionScriptValidated()
  {
    // Builds the effect's description from the assignee and target link scripts.
    return AssigneeLink.GetDescriptionScript() + " is assigned to: Hide Fleet Movements in " + TargetLink.GetDescriptionScript();
  }
}
