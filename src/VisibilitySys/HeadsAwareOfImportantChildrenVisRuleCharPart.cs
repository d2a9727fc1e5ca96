/*
 * Keeps house heads aware of a character's children. On start it subscribes to the character's
 * visibility event. It then gathers the living characters who know this character's legal father
 * or mother, and makes every head among them aware of this character. Whenever the event later
 * fires while this character is a head, it becomes aware of the children of the event's target
 * character, provided the target is legal.
 */
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Simulation.Core.Events;
using Telmetra.StarDynasties.Engine.Memory.Collections;

namespace Telmetra.StarDynasties.Engine.VisibilitySys
{
    [AttachOnEnable(typeof(Character))]
    [DetachOnDisable]
    internal class HeadsAwareOfImportantChildrenVisRuleCharPart : CharacterComponent,
        IEntityEventSubscriber<CharacterVisibilityEventArgs>
    {
        private VisibilityDom VisibilityDom;

        public override void OnAttach()
        {
            VisibilityDom = Game.Domains.Get<VisibilityDom>();
        }

        public override void OnStart()
        {            
            Character.Get<CharacterVisibilityEvent>().Subscribe(this);

            // The pooled list goes back to its pool when disposed. Both parents append into this
            // same list before the heads are filtered out.
            using (var knowingCharsCache = PooledList<Character>.Get())
            {
                if (Character.Father != null && Character.Father.IsLegal())
                {
                    Character.Father.AppendLivingCharactersThatKnowThis(knowingCharsCache);
                }
                if (Character.Mother != null && Character.Mother.IsLegal())
                {
                    Character.Mother.AppendLivingCharactersThatKnowThis(knowingCharsCache);
                }

                for (var i = 0; i < knowingCharsCache.Count; i++)
                {
                    if (knowingCharsCache[i].IsHead())
                    {
                        VisibilityDom.EnsureAwarenessOf(knowingCharsCache[i], Character);
                    }
                }
            }
        }

        public void HandleEvent(Entity entity, CharacterVisibilityEventArgs eventArgs)
        {
            // The target's legality is checked before its child list is read, so a target that is
            // not legal is skipped.
            if (Character.IsHead() && eventArgs.TargetCharacter.IsLegal())
            {
                VisibilityDom.EnsureAwarenessOf(Character, eventArgs.TargetCharacter.ChildList);
            }
        }
    }
}
