/*
 * Custom assignment that names the type of thing it refers to.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.TaskAssignment.CustomAssignments
{
    internal interface ICustomAssignmentWithReference
    {
        string ReferenceType { get; }
    }
}
