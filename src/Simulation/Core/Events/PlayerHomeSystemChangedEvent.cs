/*
 * Tracks the home system of whichever house is currently the player house and publishes a change
 * when it moves. OnAttach caches CoreDom. OnStart subscribes to the galaxy's
 * PlayerHouseChangedEvent and to the current player house's HouseHomeSystemChangedEvent. A change
 * is reported either when the player house itself is replaced or when the current house's home
 * system changes. Each publish goes to CoreDom's player-management event and then to this event's
 * own subscribers.
 */
#region

using System;
using Telmetra.StarDynasties.Engine.Diagnostics;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Utility;
using log4net;

#endregion

namespace Telmetra.StarDynasties.Engine.Simulation.Core.Events
{
	[AttachOnCreate(typeof (Galaxy), false)]
	internal class PlayerHomeSystemChangedEvent : EntityEvent<PlayerHomeSystemChangedEventArgs>,
	                                              IEntityEventSubscriber<PlayerHouseChangedEventArgs>,
	                                              IEntityEventSubscriber<HouseHomeSystemChangedEventArgs>
	{

		private static readonly ILog Log = LogManager.GetLogger(typeof (PlayerHomeSystemChangedEvent));

		private CoreDom CoreDom;

		/// <summary>
		/// Last home system published, or the one captured in OnStart. The next event reports it as
		/// its previous value.
		/// </summary>
		private StarSystem CurrentHomeSystem;

		public override void OnAttach()
		{
			CoreDom = Game.Domains.Get<CoreDom>();
		}

		public override void OnStart()
		{
			Game.Galaxy.Get<PlayerHouseChangedEvent>().Subscribe(this);
			if (Game.PlayerHouse != null)
			{
				CurrentHomeSystem = Game.PlayerHouse.HomeSystem;
				Game.PlayerHouse.Get<HouseHomeSystemChangedEvent>().Subscribe(this);
			}
		}

		/// <summary>
		/// Moves the home-system subscription from the old player house to the new one. With no new
		/// house, null is published even if CurrentHomeSystem is already null. Otherwise an event
		/// is published only when the new house's home system differs from the tracked one.
		/// </summary>
		public void HandleEvent(Entity entity, PlayerHouseChangedEventArgs eventArgs)
		{
			if (eventArgs.PrevPlayerHouse != null)
			{
				eventArgs.PrevPlayerHouse.Get<HouseHomeSystemChangedEvent>().UnsubscribeSafe(this);
			}
			if (eventArgs.NewPlayerHouse == null)
			{
				PublishEvent(null);
			}
			else
			{
				eventArgs.NewPlayerHouse.Get<HouseHomeSystemChangedEvent>().Subscribe(this);
				if (eventArgs.NewPlayerHouse.HomeSystem != CurrentHomeSystem)
				{
					PublishEvent(eventArgs.NewPlayerHouse.HomeSystem);
				}
			}
		}

		public void HandleEvent(Entity entity, HouseHomeSystemChangedEventArgs eventArgs)
		{
			// No comparison with CurrentHomeSystem here: every house-level change is forwarded.
			PublishEvent(eventArgs.NewHomeSystem);
		}

		private void PublishEvent(StarSystem newHomeSystem)
		{
			if(Log.IsDebugEnabled) Log.Debug("Player home system changed from {" + CurrentHomeSystem + "} to {" + newHomeSystem + "}, firing event");
			// The old value must be read before CurrentHomeSystem is overwritten so the arguments
			// carry both ends of the change.
			StarSystem oldHomeSystem = CurrentHomeSystem;
			CurrentHomeSystem = newHomeSystem;
			var eventArg = new PlayerHomeSystemChangedEventArgs(oldHomeSystem, newHomeSystem);
			CoreDom.PlayerManagement.PlayerHomeSystemChangedEvent.Publish(eventArg);
			Publish(eventArg);
		}

	}

	internal class PlayerHomeSystemChangedEventArgs
	{
		public readonly StarSystem PrevPlayerHomeSystem;
		public readonly StarSystem NewPlayerHomeSystem;

		public PlayerHomeSystemChangedEventArgs(StarSystem prevPlayerHomeSystem, StarSystem newPlayerHomeSystem)
		{
			PrevPlayerHomeSystem = prevPlayerHomeSystem;
			NewPlayerHomeSystem = newPlayerHomeSystem;
		}

		public override string ToString()
		{
			return "PlayerHomeSystemChangedEvent - {" + PrevPlayerHomeSystem + "} -> {" + NewPlayerHomeSystem + "}";
		}
	}
}
