/*
 * Base for Galaxy components; Galaxy is Entity cast with as, so it is null otherwise.
 */
using Telmetra.StarDynasties.Engine.Data.Entities;


namespace Telmetra.StarDynasties.Engine.DomainComponentModel
{
    class GalaxyComponent : Component
    {
        protected Galaxy Galaxy { get { return Entity as Galaxy; } }
    }
}
