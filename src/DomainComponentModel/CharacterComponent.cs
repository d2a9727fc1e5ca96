/*
 * Base for Character components; Character is Entity cast with as, so it is null otherwise.
 */
using Telmetra.StarDynasties.Engine.Data.Entities;


namespace Telmetra.StarDynasties.Engine.DomainComponentModel
{
    class CharacterComponent : Component
    {
        protected Character Character { get { return Entity as Character; } }
    }
}
