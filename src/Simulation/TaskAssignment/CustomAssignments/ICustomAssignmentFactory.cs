/*
 * Replaces an equivalent fixed assignment with a custom one and returns whether it did.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.TaskAssignment.CustomAssignments
{
    internal interface ICustomAssignmentFactory
    {
        bool ReplaceAssignmentIfEquivalent( LimitedFixedAssignmentBase limitedFixedAssignment );
    }
}
