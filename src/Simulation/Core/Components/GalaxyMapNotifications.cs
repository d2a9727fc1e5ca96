/*
 * Tracks which map notifications are suppressed on a galaxy, either all at once through one flag
 * or one update at a time through a set. Both are persisted, and both are reset in the post-tick
 * event, so a hide request only lasts until the current tick ends.
 */
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Persistence;
using System.Collections.Generic;

namespace Telmetra.StarDynasties.Engine.Simulation.Core.Components
{
	[AttachOnCreate(typeof(Galaxy), true)]
	[ModifyInNextMajorRelease]
	internal class GalaxyMapNotifications : GalaxyComponent, IPersistable, IPostTickEventHandler, ISimulationTriggerHandler, IIdentifiesIfEnabled
	{
		[PersistableField]
		private bool HideAll;

		/// <summary>
		/// Working set for per-update hiding; only its enumerable view is persisted, and loading
		/// replaces it with a new set built from the saved items.
		/// </summary>
		private HashSet<EventUpdate> ClearedUpdates;
		[PersistableProperty]
		private IEnumerable<EventUpdate> ClearedUpdates_Persistence { get => ClearedUpdates; set => ClearedUpdates = new HashSet<EventUpdate>(value); }

		public override void OnAttach()
		{
			// The set is created here only when loading has not already filled it.
			if (ClearedUpdates == null)
			{
				ClearedUpdates = new HashSet<EventUpdate>();
			}
		}

		void IPostTickEventHandler.PostTickEvent()
		{
			// Clear flags
			HideAll = false;
			ClearedUpdates.Clear();
		}

		public bool CanShowMapNotification(EventUpdate update)
		{
			return !HideAll && !ClearedUpdates.Contains(update);
		}

		public void HideNotification(EventUpdate update)
		{
			ClearedUpdates.Add(update);
		}

		public void HideAllNotifications()
		{
			HideAll = true;
		}
	}
}
