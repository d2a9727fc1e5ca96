/*
 * Assigns a character to give personal medical attention to a target. The target rule is the same
 * as the medical care filter's: non-null, enabled and in the same house, otherwise no assignment
 * is made.
 */
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Simulation.TaskAssignment;
using Telmetra.StarDynasties.Engine.Simulation.TaskAssignment.Creator.Effects;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.HealthSys.Creator
{
  internal class DoMedicalCareAssignmentEffect : DoAssignmentEffect<MedicalCareAssignmentFactory, Character>
  {
   #region Final Overrides
   protected override Assignment GetValidAssignment(House house, Character targetCharacter)
   {
    if (targetCharacter != null  &&  targetCharacter.IsEnabled  &&  targetCharacter.House == house)
     return MedicalCareAssignment.Get(Game, Factory, house, targetCharacter);

    return null;
   }


   protected override string GetDescriptionScriptValidated()
   {
    return AssigneeLink.GetDescriptionScript() + " is assigned to: Provide personal medical attention to " + TargetLink.GetDescriptionScript();
   }
   #endregion Final Overrides
  }
}
