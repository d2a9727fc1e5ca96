/*
 * Base for StarSystem components; StarSystem is Entity cast with as, so it is null otherwise.
 */
using Telmetra.StarDynasties.Engine.Data.Entities;


namespace Telmetra.StarDynasties.Engine.DomainComponentModel
{
    class StarSystemComponent : Component
    {
        protected StarSystem StarSystem { get { return Entity as StarSystem; } }
    }
}
