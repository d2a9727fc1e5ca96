/*
 * Social status event recording that a character lost one or more star systems. Instances come
 * from a pool through the two Get overloads, which initialise the event and refill its system
 * list. OnRelease empties that list when the instance goes back to the pool. The systems are
 * persisted and also passed to the event text under "LostSystems".
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Simulation.SocialStatus;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Emotions
{
	internal class SystemLostStatusEvent : SocialStatusEvent
	{
		public static SystemLostStatusEvent Get(Game game, EventUpdate update, Character character,
			IList<StarSystem> lostSystemList)
		{
			// Either a pooled instance is returned or a new one is built through the protected
			// constructor.
			SystemLostStatusEvent lostEvent = DisposablePooledObject.Get(() => new SystemLostStatusEvent());

			lostEvent.Initialize(game, "Politics.SystemLostStatusEvent", update, character);

			// A reused instance may still hold the list from an earlier use, so that list is
			// cleared and reused; a new instance gets a new list.
			if (lostEvent.LostSystemList == null)
			{
				lostEvent.LostSystemList = new List<StarSystem>();
			}
			else
			{
				lostEvent.LostSystemList.Clear();
			}

			// The systems are copied into the event's own list, so later changes to the caller's
			// list do not affect the event.
			for (int i = 0; i < lostSystemList.Count; i++)
			{
				lostEvent.LostSystemList.Add(lostSystemList[i]);
			}

			return lostEvent;
		}

		/// <summary>
		/// Single-system overload with the same pooling and reset steps, storing just the one
		/// system.
		/// </summary>
		public static SystemLostStatusEvent Get(Game game, EventUpdate update, Character character,
			StarSystem lostSystem)
		{
			SystemLostStatusEvent lostEvent = DisposablePooledObject.Get(() => new SystemLostStatusEvent());

			lostEvent.Initialize(game, "Politics.SystemLostStatusEvent", update, character);

			if (lostEvent.LostSystemList == null)
			{
				lostEvent.LostSystemList = new List<StarSystem>();
			}
			else
			{
				lostEvent.LostSystemList.Clear();
			}

			lostEvent.LostSystemList.Add(lostSystem);

			return lostEvent;
		}

		#region Persistent Properties

		[PersistableProperty]
		public IEnumerable<StarSystem> LostSystems
		{
			get { return LostSystemList; }
			// Loading copies the persisted sequence into a new list owned by the event.
			private set { LostSystemList = new List<StarSystem>(value); }
		}

		#endregion

		#region Private Fields

		private List<StarSystem> LostSystemList;

		#endregion

		#region Disposable Pooled Object

		/// <summary>
		/// Protected so that instances are created through the pool in Get.
		/// </summary>
		protected SystemLostStatusEvent()
		{
		}

		protected override void OnRelease()
		{
			// Emptying the list on release means a pooled instance holds no system references
			// while it is idle.
			LostSystemList.Clear();
		}

		#endregion

		protected override void PopulateTextDictionary(Dictionary<string, object> dictionary)
		{
			dictionary["LostSystems"] = LostSystemList;
		}
	}
}
