/*
 * Declares a world entity type that adds nothing to WorldEntity.
 */
namespace Telmetra.StarDynasties.Engine
{
    using Telmetra.StarDynasties.Engine.Simulation.Core;

    internal class Region : WorldEntity
    {
    }
}
