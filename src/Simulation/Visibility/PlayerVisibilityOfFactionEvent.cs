/*
 * Entity event carrying PlayerVisibilityOfFactionEventArgs, with no members of its own.
 */
using Telmetra.StarDynasties.Engine.DomainComponentModel;

namespace Telmetra.StarDynasties.Engine.Simulation.Visibility
{
    internal class PlayerVisibilityOfFactionEvent : EntityEvent<PlayerVisibilityOfFactionEventArgs>
    {
    }
}
