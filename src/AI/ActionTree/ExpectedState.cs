/*
 * Outcome that a node's analysis predicts: success, failure, or indeterminate.
 */
namespace Telmetra.StarDynasties.Engine.AI.ActionTree
{
    enum ExpectedState
    {
        Success,
        Failure,
        Indeterminate
    }
}
