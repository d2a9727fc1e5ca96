/*
 * Binds the generic IsNot filter to Secret, adding no members of its own.
 */
using JetBrains.Annotations;
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;
using Telmetra.StarDynasties.Engine.SecuritySys;

namespace Telmetra.StarDynasties.Engine.Simulation.SecuritySys.Creator.Filters
{
    [PublicAPI]
    internal class SecretIsNot : IsNot<Secret>
    {
    }
}
