/*
 * Base for League components; League is Entity cast with as, so it is null otherwise.
 */
using Telmetra.StarDynasties.Engine.Data.Entities;


namespace Telmetra.StarDynasties.Engine.DomainComponentModel
{
    class LeagueComponent : Component
    {
        protected League League { get { return Entity as League; } }
    }
}
