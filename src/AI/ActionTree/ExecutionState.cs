/*
 * Three outcomes a node's selection can report: success, still executing, or failure.
 */
namespace Telmetra.StarDynasties.Engine.AI.ActionTree
{
    enum ExecutionState
    {
        Success,
        Executing,
        Failure
    }
}
