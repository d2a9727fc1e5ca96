/*
 * Derives a system's league changes from its faction. The instance on a StarSystem listens to the
 * system's faction changes and to its current faction's league changes. Whenever the effective
 * league differs, it publishes on itself and on both the previous and new leagues' instances.
 * League-attached instances subscribe to nothing and only relay these publications, so a league's
 * subscribers see every system entering or leaving it. The pooled arguments are disposed as soon
 * as the three publications finish.
 */
#region

using System;
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Memory;

#endregion

namespace Telmetra.StarDynasties.Engine.Simulation.Core.Events
{
	[AttachOnCreate(typeof (StarSystem), false), AttachOnCreate(typeof (League), false), DetachOnDisable(false)]
	internal class SystemLeagueChangedEvent : EntityEvent<SystemLeagueChangedEventArgs>,
	                                              IEntityEventSubscriber<SystemFactionChangedEventArgs>,
	                                              IEntityEventSubscriber<FactionLeagueChangedEventArgs>
	{
		public override void OnStart()
		{
			base.OnStart();
			// Only the StarSystem instance subscribes; on a League, Entity is not a StarSystem and
			// this is skipped.
			var starSystem = Entity as StarSystem;
			if (starSystem != null)
			{
				starSystem.Get<SystemFactionChangedEvent>().Subscribe(this);
				if (starSystem.Faction != null)
				{
					// A system without a faction has no league to follow until a faction change
					// arrives.
					starSystem.Faction.Get<FactionLeagueChangedEvent>().Subscribe(this);
				}
			}
		}

		/// <summary>
		/// A null faction counts as no league. For example, moving from faction A in league L to
		/// faction B in L publishes nothing; if B is in league M, it publishes L to M. Losing the
		/// faction entirely publishes L to null.
		/// </summary>
		void IEntityEventSubscriber<SystemFactionChangedEventArgs>.HandleEvent(Entity entity, SystemFactionChangedEventArgs eventArgs)
		{
			League prevLeague = null;
			League newLeague = null;
			if (eventArgs.PrevFaction != null)
			{
				eventArgs.PrevFaction.Get<FactionLeagueChangedEvent>().Unsubscribe(this);
				prevLeague = eventArgs.PrevFaction.League;
			}
			if (eventArgs.NewFaction != null)
			{
				eventArgs.NewFaction.Get<FactionLeagueChangedEvent>().Subscribe(this);
				newLeague = eventArgs.NewFaction.League;
			}
			if (prevLeague != newLeague)
			{
				TriggerEvent(prevLeague, newLeague);
			}
		}

		void IEntityEventSubscriber<FactionLeagueChangedEventArgs>.HandleEvent(Entity entity, FactionLeagueChangedEventArgs eventArgs)
		{
			// Forwards only when the reporting faction is still this system's faction.
			if ((Entity as StarSystem).Faction == eventArgs.Faction)
			{
				TriggerEvent(eventArgs.PrevLeague, eventArgs.NewLeague);
			}
		}

		private void TriggerEvent(League prevLeague, League newLeague)
		{
			// The same argument object is published to up to three events and is disposed only
			// after all of them return.
			using (var eventArgs = SystemLeagueChangedEventArgs.Get(Entity as StarSystem, prevLeague, newLeague))
			{
				Publish(eventArgs);
				if (prevLeague != null)
				{
					prevLeague.Get<SystemLeagueChangedEvent>().Publish(eventArgs);
				}
				if (newLeague != null)
				{
					newLeague.Get<SystemLeagueChangedEvent>().Publish(eventArgs);
				}
			}
		}

	}

	internal class SystemLeagueChangedEventArgs : DisposablePooledObject
	{
		
		public StarSystem StarSystem { get; private set; }
		public League PrevLeague { get; private set; }
		public League NewLeague { get; private set; }

		public static SystemLeagueChangedEventArgs Get(StarSystem starSystem, League prevLeague, League newLeague)
		{
			var eventArgs = Get<SystemLeagueChangedEventArgs>(() => new SystemLeagueChangedEventArgs(), 128);
			eventArgs.StarSystem = starSystem;
			eventArgs.PrevLeague = prevLeague;
			eventArgs.NewLeague = newLeague;
			return eventArgs;
		}

		private SystemLeagueChangedEventArgs()
		{
		}

		/// <summary>
		/// Clears all references so a reused instance does not keep entities alive.
		/// </summary>
		protected override void OnRelease()
		{
			base.OnRelease();
			StarSystem = null;
			PrevLeague = null;
			NewLeague = null;
		}

	}
}
