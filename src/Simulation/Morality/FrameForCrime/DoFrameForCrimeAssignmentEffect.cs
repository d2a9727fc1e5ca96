/*
 * Applies a frame-for-crime assignment as a scripted effect, using the same
 * FrameForCrimeAssignment.Get lookup as the matching filter to build the assignment for a house
 * and target.
 */
using Telmetra.StarDynasties.Engine.Simulation.TaskAssignment;
using Telmetra.StarDynasties.Engine.Simulation.TaskAssignment.Creator.Effects;

namespace Telmetra.StarDynasties.Engine.Simulation.Morality.FrameForCrime
{
    internal class DoFrameForCrimeAssignmentEffect : DoAssignmentEffect<FrameForCrimeAssignmentFactory, Character>
    {
        protected override Assignment GetValidAssignment(House house, Character targetCharacter)
        {
            return FrameForCrimeAssignment.Get(Game, Factory, house, targetCharacter);
        }

        protected override string GetDescriptionScriptValidated()
        {
            // Produces text of the form "<assignee> is assigned to: Defame <target>".
            return AssigneeLink.GetDescriptionScript() + " is assigned to: Defame " + TargetLink.GetDescriptionScript();
        }
    }
}
