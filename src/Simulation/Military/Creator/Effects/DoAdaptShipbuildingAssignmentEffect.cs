/*
 * Story effect that assigns a house to the shipbuilding adaptation task at a star system, using a
 * vessel type picked from a fixed selection child. The system must be populated and inside the
 * house's domain according to the core domain traversal, or no assignment is produced. The
 * matching can-do filter runs the same checks, so for the same house, system and vessel the filter
 * and the effect reach the same answer.
 */
using System;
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

class DoAdaptShipbuildingAssignmentEffect : DoAssignmentEffect<AdaptShipbuildingAssignmentFactory, StarSystem>
{
  private readonly StoryEnumSelectionNode<Vessel> VesselSelection;
  private CoreDom CoreDom;

  public DoAdaptShipbuildingAssignmentEffect()
  {
    AddFixedChild(VesselSelection = new StoryEnumSelectionNode<Vessel>("Target Vessel Type"));
  }

  protected override void OnRefsUpdated()
  {
    base.OnRefsUpdated();
    // CoreDom stays null while no game is attached. GetValidAssignment dereferences it for any
    // populated target, so references must be updated with a game first.
    CoreDom = Game?.Domains.Get<CoreDom>();
  }

  protected override Assignment GetValidAssignment(House house, StarSystem targetSystem)
  {
    if (targetSystem != null && targetSystem.IsPopulated() && CoreDom.Traversal.IsMemberOfDomainOf(house, targetSystem))
    {
      // The selected vessel type is read at the moment the assignment is requested, not when the
      // node is built.
      return AdaptShipbuildingAssignment.Get(Game, Factory, house, targetSystem, VesselSelection.GetSelectedItem());
    }

    return null;
  }

  protected override string GetDescriptionScriptValidated()
  {
    return AssigneeLink.GetDescriptionScript() + " is assigned to task: Shift Composition of Fleet at " + TargetLink.GetDescriptionScript();
  }
}
