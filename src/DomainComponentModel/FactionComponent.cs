/*
 * Base for Faction components; Faction is Entity cast with as, so it is null otherwise.
 */
using Telmetra.StarDynasties.Engine.Data.Entities;


namespace Telmetra.StarDynasties.Engine.DomainComponentModel
{
    class FactionComponent : Component
    {
        protected Faction Faction { get { return Entity as Faction; } }
    }
}
