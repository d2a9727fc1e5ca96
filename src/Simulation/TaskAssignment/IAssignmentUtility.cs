/*
 * A persistable utility scorer for an assignee in a given location state, with a Reset method.
 */
using JetBrains.Annotations;
using Telmetra.StarDynasties.Engine.Persistence;

namespace Telmetra.StarDynasties.Engine.Simulation.TaskAssignment
{
    internal interface IAssignmentUtility : IPersistable
    {
        void Reset();

        float GetUtility([NotNull] Character assignee, AssigneeLocation assigneeLocation);
    }
}
