/*
 * Contract for a discoverable element of a subject entity: pure queries for discoverability,
 * per-investigator difficulty and location, and Discover, the one mutating call, which returns a
 * change record.
 */
using JetBrains.Annotations;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Evaluator;

namespace Telmetra.StarDynasties.Engine.Simulation.SecuritySys
{
    internal interface InvestigationElement
    {
        [Pure]
        bool CanBeDiscovered(Entity subject);

        [Pure]
        InvestigationDifficulty GetDifficulty(Character investigator, Entity subject);

        [Pure]
        StarSystem GetDiscoveryLocation(Entity subject);
        EventUpdateChangeRecord Discover(Entity subject, IList<Character> appendInfoChars);
    }
}
