/*
 * Whether an assignee is moving; Undefined is first and so the default.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.TaskAssignment
{
    internal enum AssigneeLocation
    {
        Undefined,
        NotMoving,
        Moving
    }
}
