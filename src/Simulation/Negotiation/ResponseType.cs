/*
 * Three responses to a negotiable: accept, refuse or counter; Accept is the default.
 */
using JetBrains.Annotations;

namespace Telmetra.StarDynasties.Engine.Simulation.Negotiation
{
    internal enum ResponseType
    {
        [UsedImplicitly] Accept,
        [UsedImplicitly] Refuse,
        [UsedImplicitly] Counter
    }
}
