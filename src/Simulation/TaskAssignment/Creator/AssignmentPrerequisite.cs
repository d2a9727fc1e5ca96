/*
 * Specializes ChoicePrerequisite for Assignment with no members of its own, so all behaviour comes
 * from the generic base.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Effects.Decisions;
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.Creator;


namespace Telmetra.StarDynasties.Engine.Simulation.TaskAssignment.Creator
{
    internal class AssignmentPrerequisite : ChoicePrerequisite<Assignment>
    {

    }
}
