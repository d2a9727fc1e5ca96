/*
 * Story filter that builds an Improve Relations assignment for the house toward a character, or
 * gives null when the character can't be a target.
 */
using Telmetra.StarDynasties.Engine.Simulation.TaskAssignment;
using Telmetra.StarDynasties.Engine.Simulation.TaskAssignment.Creator.Filters;
namespace Telmetra.StarDynasties.Engine.Simulation.Diplomacy.Creator {
    internal class CanDoImproveRelationsAssignmentFilter :
CanDoAssignmentFilter<ImproveRelationsAssignmentFactory, Character> {
    protected override Assignment GetValidAssignment(House house, Character targetCharacter) {
      // Yields null when the target is missing, is the head, is unknown to the head or is
      // disabled. The null test runs first, so the later calls never get a null target.
      return !(targetCharacter == null || targetCharacter == house.GetCurrentHead()) && house.GetCurrentHead().IsAwareOf(targetCharacter) && targetCharacter.IsEnabled ? ImproveRelationsAssignment.Get(Game, Factory, house, targetCharacter) : null;
    }
    public override string GetDescriptionScript() {
      return "assignable to task: Improve Relations with " + TargetLink.GetDescriptionScript();
    }
  }
}
