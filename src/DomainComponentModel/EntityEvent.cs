/*
 * Gives an entity a publish/subscribe channel for messages of type T, kept as a component on that
 * entity. Subscribers are held in a list. Unsubscribing only nulls a slot, and Publish and Trim
 * later remove null slots and subscribers that report themselves disabled. Persistable subscribers
 * are saved with the component. Extension methods allow subscribe and unsubscribe calls on a null
 * event.
 */
using System;
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Persistence;
using log4net;
using System.Linq;

namespace Telmetra.StarDynasties.Engine.DomainComponentModel
{
    [DetachOnDisable(true)]
    internal class EntityEvent<T> : Component, IPersistable, ITrimmable
    {
        private static ILog Log = LogManager.GetLogger(typeof(EntityEvent<T>));

        public bool AnySubscribed
        {
            get { return (SubscriberList != null) && SubscriberList.Count > 0; }
        }

        private List<IEntityEventSubscriber<T>> SubscriberList = new List<IEntityEventSubscriber<T>>();

        public void Subscribe(IEntityEventSubscriber<T> subscriber)
        {
            // Duplicates are ignored. A subscriber whose old slot was nulled but not yet purged is
            // added again at the end.
            if (subscriber != null && !SubscriberList.Contains(subscriber))
                SubscriberList.Add(subscriber);
        }

        /// <summary>
        /// Nulls the slot instead of removing it, so a Publish loop that is running does not skip
        /// or repeat entries when indexes shift.
        /// </summary>
        public void Unsubscribe(IEntityEventSubscriber<T> subscriber)
        {
            for (int i = 0; i < SubscriberList.Count; i++)
            {
                if (SubscriberList[i] == subscriber)
                {
                    SubscriberList[i] = null;
                    return;
                }
            }
        }

        public bool IsSubscribed(IEntityEventSubscriber<T> subscriber)
        {
            return SubscriberList.Contains(subscriber);
        }

        /// <summary>
        /// Count is reread on every iteration, so subscribers added by a handler during this call
        /// are called in the same pass. For example, with [A, null, B]: at i=1 the null is removed
        /// and i drops back to 0, then B is called at i=1.
        /// </summary>
        public void Publish(T message)
        {
            for (int i = 0; i < SubscriberList.Count; i++)
            {
                // Disabled subscribers are removed permanently, not just skipped for this message.
                if (SubscriberList[i] == null || (SubscriberList[i] is IIdentifiesIfEnabled && !((IIdentifiesIfEnabled) SubscriberList[i]).IsEnabled))
                {
                    SubscriberList.RemoveAt(i);
                    i--;
                    continue;
                }

                try
                {
                    // A handler's exception is logged so the remaining subscribers still receive
                    // the message.
                    SubscriberList[i].HandleEvent(Entity, message);
                }
                catch(Exception ex)
                {
                    Log.Error("Exception in event handler for " + typeof(T).Name, ex);
                }
            }
        }

        public virtual void Trim()
        {
            for (int i = 0; i < SubscriberList.Count; i++)
            {
                if (SubscriberList[i] == null || (SubscriberList[i] is IIdentifiesIfEnabled && !((IIdentifiesIfEnabled)SubscriberList[i]).IsEnabled))
                {
                    SubscriberList.RemoveAt(i);
                    i--;
                }
            }
        }

        public override void OnDisable()
        {
            // All subscriptions are dropped when the library treats this component as
            // detach-on-disable.
            if (Game.ComponentLibrary.IsDetachOnDisable(this))
                SubscriberList.Clear();
        }

        #region persistence
        [PersistableProperty]
        private IEnumerable<IPersistable> SubscriberPersistence
        {
            get
            {
                // Only persistable subscribers are saved; after loading, the others are gone.
                return SubscriberList.Where(s => s is IPersistable).Cast<IPersistable>();
            }

            set
            {
                // clear to make sure no oneelse subscribed
                SubscriberList = value.Cast<IEntityEventSubscriber<T>>().ToList();
            }
        }
        #endregion
    }

    /// <summary>
    /// Saved with its entity, as every EntityEvent is.
    /// </summary>
    internal class PersistedEntityEvent<T> : EntityEvent<T>, IPersistable
    {
    }

    // these are just for syntactic sugar
    //  when the addressible is null, subscrib/unsubscribe doesn't fail
    internal static class EntityEventHandlerExtensions
    {
        /// <summary>
        /// Lets callers subscribe through an event reference that may be null without checking it
        /// first.
        /// </summary>
        public static void SubscribeSafe<T>(this EntityEvent<T> entityEvent, IEntityEventSubscriber<T> subscriber)
        {
            if (entityEvent != null)
                entityEvent.Subscribe(subscriber);
        }

        public static void UnsubscribeSafe<T>(this EntityEvent<T> entityEvent, IEntityEventSubscriber<T> subscriber)
        {
            if (entityEvent != null)
                entityEvent.Unsubscribe(subscriber);
        }
    }
}
