/*
 * Makes a personal medical care assignment available only for a non-null, enabled target character
 * of the same house; any other target gives null. The description names the target through
 * TargetLink.
 */
using Telmetra.StarDynasties.Engine.Simulation.TaskAssignment;
using Telmetra.StarDynasties.Engine.Simulation.TaskAssignment.Creator.Filters;

namespace Telmetra.StarDynasties.Engine.Simulation.HealthSys.Creator
{
  internal class CanDoMedicalCareAssignmentFilter : CanDoAssignmentFilter<MedicalCareAssignmentFactory, Character>
  {
   protected override Assignment GetValidAssignment(House house, Character targetCharacter)
   {
    if (targetCharacter != null  &&  targetCharacter.IsEnabled  &&  targetCharacter.House == house)
     return MedicalCareAssignment.Get(Game, Factory, house, targetCharacter);

    return null;
   }


   public override string GetDescriptionScript()
   {
    return "assignable to: Provide personal medical attention to " + TargetLink.GetDescriptionScript();
   }
  }
}
