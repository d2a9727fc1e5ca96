/*
 * Base for House components; House is Entity cast with as, so it is null otherwise.
 */
using Telmetra.StarDynasties.Engine.Data.Entities;


namespace Telmetra.StarDynasties.Engine.DomainComponentModel
{
    class HouseComponent : Component
    {
        protected House House { get { return Entity as House; } }
    }
}
