/*
 * Five kinds of negotiable item: request, offer, response, threat and favour request; Request is
 * the zero default.
 */
using System.Reflection;
using JetBrains.Annotations;

namespace Telmetra.StarDynasties.Engine.Simulation.Negotiation
{
    [Obfuscation(Exclude = true, ApplyToMembers = false)]
    internal enum NegotiableType
    {
        [UsedImplicitly] Request,
        [UsedImplicitly] Offer,
        [UsedImplicitly] Response,
        [UsedImplicitly] Threat,
        [UsedImplicitly] FavourRequest
    }
}
