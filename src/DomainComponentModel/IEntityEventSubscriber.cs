/*
 * Receives an event with argument type T together with the entity it concerns; T is contravariant.
 */
namespace Telmetra.StarDynasties.Engine.DomainComponentModel
{
    internal interface IEntityEventSubscriber<in T>
    {
        void HandleEvent(Entity entity, T eventArgs);
    }
}
