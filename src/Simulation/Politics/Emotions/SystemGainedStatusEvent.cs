/*
 * Social status event recording that a character gained one or more star systems. Instances come
 * from a pool through the two Get overloads, which initialise the event and refill its system
 * list. OnRelease empties that list when the instance goes back to the pool. The systems are
 * persisted and also passed to the event text under "GainedSystems".
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Simulation.SocialStatus;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Emotions
{
    internal class SystemGainedStatusEvent : SocialStatusEvent
    {
        public static SystemGainedStatusEvent Get(Game game, EventUpdate update, Character character,
            IList<StarSystem> gainedSystemList)
        {
            // Either a pooled instance is returned or a new one is built through the protected
            // constructor.
            SystemGainedStatusEvent gainedEvent = DisposablePooledObject.Get(() => new SystemGainedStatusEvent());

            gainedEvent.Initialize(game, "Politics.SystemGainedStatusEvent", update, character);

            // A reused instance may still hold the list from an earlier use, so that list is
            // cleared and reused; a new instance gets a new list.
            if (gainedEvent.GainedSystemList == null)
            {
                gainedEvent.GainedSystemList = new List<StarSystem>();
            }
            else
            {
                gainedEvent.GainedSystemList.Clear();
            }

            // The systems are copied into the event's own list, so later changes to the caller's
            // list do not affect the event.
            for (int i = 0; i < gainedSystemList.Count; i++)
            {
                gainedEvent.GainedSystemList.Add(gainedSystemList[i]);
            }

            return gainedEvent;
        }

        /// <summary>
        /// Single-system overload with the same pooling and reset steps, storing just the one
        /// system.
        /// </summary>
        public static SystemGainedStatusEvent Get(Game game, EventUpdate update, Character character, StarSystem
            gainedSystem)
        {
            SystemGainedStatusEvent gainedEvent = DisposablePooledObject.Get(() => new SystemGainedStatusEvent());

            gainedEvent.Initialize(game, "Politics.SystemGainedStatusEvent", update, character);

            if (gainedEvent.GainedSystemList == null)
            {
                gainedEvent.GainedSystemList = new List<StarSystem>();
            }
            else
            {
                gainedEvent.GainedSystemList.Clear();
            }

            gainedEvent.GainedSystemList.Add(gainedSystem);

            return gainedEvent;
        }
        
        #region Persistent Properties

        [PersistableProperty]
        public IEnumerable<StarSystem> GainedSystems
        {
            get { return GainedSystemList; }
            // Loading copies the persisted sequence into a new list owned by the event.
            private set { GainedSystemList = new List<StarSystem>(value); }
        }

        #endregion

        #region Private Fields

        private List<StarSystem> GainedSystemList;

        #endregion
        
		#region Disposable Pooled Object

		/// <summary>
		/// Protected so that instances are created through the pool in Get.
		/// </summary>
		protected SystemGainedStatusEvent()
		{
		}

		protected override void OnRelease()
		{
			// Emptying the list on release means a pooled instance holds no system references
			// while it is idle.
			GainedSystemList.Clear();
		}

		#endregion

        protected override void PopulateTextDictionary(Dictionary<string, object> dictionary)
        {
            // Exposes the gained systems to the status event's text.
            dictionary["GainedSystems"] = GainedSystemList;
        }
    }
}
