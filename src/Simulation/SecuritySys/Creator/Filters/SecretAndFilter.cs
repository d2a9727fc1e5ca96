/*
 * Exposes the generic AND filter for secrets under the readable name shown in the attribute,
 * adding no members of its own.
 */
using JetBrains.Annotations;
using Telmetra.StarDynasties.Engine.Creator;
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;
using Telmetra.StarDynasties.Engine.SecuritySys;

namespace Telmetra.StarDynasties.Engine.Simulation.SecuritySys.Creator.Filters
{
    [PublicAPI]
    [UseReadableName("Are All True For Secret (AND)")]
    internal class SecretAndFilter : AndFilter<Secret>
    {
    }
}
