/*
 * Story filter that tests whether a house can take the shipbuilding adaptation task at a star
 * system for a selected vessel type. It returns an assignment only for a populated system inside
 * the house's domain and returns null otherwise, which matches the corresponding effect.
 */
using System;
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

class CanDoAdaptShipbuildingAssignmentFilter : CanDoAssignmentFilter<AdaptShipbuildingAssignmentFactory, StarSystem>
{
  private readonly StoryEnumSelectionNode<Vessel> VesselSelection;
  private CoreDom CoreDom;

  public CanDoAdaptShipbuildingAssignmentFilter()
  {
    AddFixedChild(VesselSelection = new StoryEnumSelectionNode<Vessel>("Target Vessel Type"));
  }

  protected override void OnRefsUpdated()
  {
    base.OnRefsUpdated();
    // CoreDom stays null while no game is attached. The domain test dereferences it for any
    // populated target, so references must be updated with a game first.
    CoreDom = Game?.Domains.Get<CoreDom>();
  }

  protected override Assignment GetValidAssignment(House house, StarSystem targetSystem)
  {
    if (targetSystem != null && targetSystem.IsPopulated() && CoreDom.Traversal.IsMemberOfDomainOf(house, targetSystem))
    {
      // The vessel type is read each time the check runs, so changing the selection changes which
      // assignment is looked up.
      return AdaptShipbuildingAssignment.Get(Game, Factory, house, targetSystem, VesselSelection.GetSelectedItem());
    }

    return null;
  }

  public override string GetDescriptionScript()
  {
    // Phrased as a predicate that follows the subject's own description, unlike the effect's full
    // sentence.
    return "assignable to task: Shift Composition of Fleet at " + TargetLink.GetDescriptionScript();
  }
}
