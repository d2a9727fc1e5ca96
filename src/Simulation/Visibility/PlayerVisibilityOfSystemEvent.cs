/*
 * Entity event carrying PlayerVisibilityOfSystemEventArgs, with no members of its own.
 */
using Telmetra.StarDynasties.Engine.DomainComponentModel;

namespace Telmetra.StarDynasties.Engine.Simulation.Visibility
{
    internal class PlayerVisibilityOfSystemEvent : EntityEvent<PlayerVisibilityOfSystemEventArgs>
    {
    }
}
