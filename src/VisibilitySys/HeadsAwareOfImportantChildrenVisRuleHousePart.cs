/*
 * Applies the children-awareness rule at house level whenever a house gets a head. On start it
 * subscribes to legal-head and acting-head changes, then runs the rule for the current legal and
 * acting heads. Each later change runs the rule for the new head, if there is one. The rule makes
 * the head aware of the children of every legal character it knows. If the head is legal, every
 * head among the living characters who know it becomes aware of the head's own children.
 */
using System.Linq;

using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Simulation.Core.Events;
using Telmetra.StarDynasties.Engine.Memory.Collections;

namespace Telmetra.StarDynasties.Engine.VisibilitySys
{
    [AttachOnEnable(typeof(House))]
    [DetachOnDisable]
    internal class HeadsAwareOfImportantChildrenVisRuleHousePart : HouseComponent,
        IEntityEventSubscriber<LegalHeadChangedEventArgs>,
        IEntityEventSubscriber<ActingHeadChangedEventArgs>
    {
        private VisibilityDom VisibilityDom;

        public override void OnAttach()
        {
            VisibilityDom = Game.Domains.Get<VisibilityDom>();
        }

        public override void OnStart()
        {
            House.Get<LegalHeadChangedEvent>().Subscribe(this);
            House.Get<ActingHeadChangedEvent>().Subscribe(this);

            if (House.LegalHead != null)
            {
                EnsureRuleFor(House.LegalHead);
            }

            // If the acting head is also the legal head, the rule runs a second time for the same
            // character.
            var actingHead = House.GetActingHead();
            if (actingHead != null)
            {
                EnsureRuleFor(actingHead);
            }
        }

        public void HandleEvent(Entity entity, LegalHeadChangedEventArgs eventArgs)
        {
            if (eventArgs.NewLegalHead != null)
            {
                EnsureRuleFor(eventArgs.NewLegalHead);
            }
        }

        public void HandleEvent(Entity entity, ActingHeadChangedEventArgs eventArgs)
        {
            if (eventArgs.NewActingHead != null)
            {
                EnsureRuleFor(eventArgs.NewActingHead);
            }
        }

        private void EnsureRuleFor(Character newHead)
        {
            // Children.
            foreach (var child in newHead.KnownCharacterList.Where(c => c.IsLegal()).ToList())
            {
                // The known list is filtered and copied with ToList before the loop, so the loop
                // walks a snapshot rather than the live list.
                VisibilityDom.EnsureAwarenessOf(newHead, child.ChildList);
            }

            // Others - parents.
            if (newHead.IsLegal())  // !!! Cannot do outrule processing for dummies because we cannot get their list of knowing characters estimate.
            {
                // The returned list is disposed at the end of the using block. Only the heads
                // among these living knowers gain awareness.
                using (var knowingCharsCache = newHead.GetLivingCharactersThatKnowThis())
                {
                    for (var i = 0; i < knowingCharsCache.Count; i++)
                    {
                        if (knowingCharsCache[i].IsHead())
                        {
                            VisibilityDom.EnsureAwarenessOf(knowingCharsCache[i], newHead.ChildList);
                        }
                    }
                }
            }
        }
    }
}
