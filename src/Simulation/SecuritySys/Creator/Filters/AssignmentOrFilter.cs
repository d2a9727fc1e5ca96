/*
 * Exposes the generic OR filter for secrets under the readable name shown in the attribute, adding
 * no members of its own.
 */
using JetBrains.Annotations;
using Telmetra.StarDynasties.Engine.Creator;
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;
using Telmetra.StarDynasties.Engine.SecuritySys;

namespace Telmetra.StarDynasties.Engine.Simulation.SecuritySys.Creator.Filters
{
    [PublicAPI]
    [UseReadableName("Are Any True For Secret (OR)")]
    internal class AssignmentOrFilter : OrFilter<Secret>
    {
    }
}
