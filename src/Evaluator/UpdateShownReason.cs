/*
 * NotYetDetermined is first, so an unassigned field of this type holds it until another reason is
 * set.
 */
namespace Telmetra.StarDynasties.Engine.Evaluator
{
    internal enum UpdateShownReason
    {
        NotYetDetermined,
        Decision,
        Context,
        Player,
        Importance
    }
}
