/*
 * Clears masking on an implementer through a single ClearMasking call.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.Negotiation.Utility
{
    internal interface IResettableMask
    {
        void ClearMasking();
    }
}
