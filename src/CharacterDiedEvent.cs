/*
 * When a character's component is disabled, the death is announced both to the entity's own
 * subscribers and to the inheritance domain's death event.
 */
using log4net;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Simulation;
using Telmetra.StarDynasties.Engine.Inheritance;

namespace Telmetra.StarDynasties.Engine
{
    [AttachOnEnable(typeof(Character))]
    class CharacterDiedEvent : EntityEvent<CharacterDiedEventArgs>
    {
        private static ILog Log = LogManager.GetLogger(typeof(CharacterDiedEvent));
        
        public override void OnDisable()
        {
            // One pooled args object serves both publishes and is disposed when the using block
            // ends.
            using (var eventArgs = CharacterDiedEventArgs.Get(Entity as Character))
            {
                Publish(eventArgs);
                Game.Domains.Get<InheritanceDom>().CharacterDiedEvent.Publish(eventArgs);
            }
            // The base teardown runs only after both notifications.
            base.OnDisable();
        }
    }
}
