/*
 * Answers the generic assignment filter's check for the frame-for-crime assignment: a house and
 * target character pass when FrameForCrimeAssignment.Get returns an assignment for them.
 */
using Telmetra.StarDynasties.Engine.Simulation.TaskAssignment;
using Telmetra.StarDynasties.Engine.Simulation.TaskAssignment.Creator.Filters;

namespace Telmetra.StarDynasties.Engine.Simulation.Morality.FrameForCrime
{
    internal class CanDoFrameForCrimeAssignmentFilter : CanDoAssignmentFilter<FrameForCrimeAssignmentFactory, Character>
    {
        protected override Assignment GetValidAssignment(House house, Character targetCharacter)
        {
            return FrameForCrimeAssignment.Get(Game, Factory, house, targetCharacter);
        }

        public override string GetDescriptionScript()
        {
            // The label shown to players says "Defame", followed by the target link's own
            // description text.
            return "assignable to: Defame " + TargetLink.GetDescriptionScript();
        }
    }
}
