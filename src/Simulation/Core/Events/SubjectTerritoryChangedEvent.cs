/*
 * Keeps, for each House, a cached list of the star systems in its domain and publishes which
 * systems were added or removed. OnStart captures the house type and the domain's systems. It then
 * subscribes to the house's type changes and, depending on type, to league-level (Archon) or
 * faction-level (Leading) system changes. A type change moves those subscriptions and then either
 * prunes systems outside the new domain or adds the missing ones. Single system moves add or
 * remove one entry. IntegrityCheck compares the cache with a fresh traversal. Event arguments are
 * disposed right after publishing, so subscribers must copy anything they keep.
 */
#region

using System;
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.Diagnostics;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Utility;

#endregion

namespace Telmetra.StarDynasties.Engine.Simulation.Core.Events
{
	[AttachOnCreate(typeof (House), false)]
	internal class SubjectTerritoryChangedEvent :
		EntityEvent<SubjectTerritoryChangedEventArgs>,
		IIntegrityChecker,
		IEntityEventSubscriber<HouseTypeChangedEventArgs>,
		IEntityEventSubscriber<SystemFactionChangedEventArgs>,
		IEntityEventSubscriber<SystemLeagueChangedEventArgs>
	{

		private CoreDom CoreDom;

		/// <summary>
		/// Cached systems of the house's domain. IntegrityCheck expects it to equal
		/// CoreDom.Traversal.GetSystems for the domain, with no extras and nothing missing.
		/// </summary>
		private List<StarSystem> Territory = new List<StarSystem>();
		/// <summary>
		/// House type at the last update. It decides whether this object listens to the league's or
		/// the faction's system events.
		/// </summary>
		private HouseType HouseType;

		private House House
		{
			get { return Entity as House; }
		}

		public override void OnAttach()
		{
			base.OnAttach();
			CoreDom = Game.Domains.Get<CoreDom>();
		}

		public override void OnStart()
		{
			base.OnStart();
			HouseType = House.GetHouseType();
			// The traversal result is disposed by using, so its contents are copied into Territory
			// inside the block.
			using (var systems = CoreDom.Traversal.GetSystems(House.GetDomain()))
			{
				Territory.AddFromList(systems);
			}
			House.Get<HouseTypeChangedEvent>().Subscribe(this);
			// Other house types subscribe to neither event, so their territory changes only
			// through a later type change.
			if (HouseType == HouseType.Archon)
			{
				House.GetLeague().Get<SystemLeagueChangedEvent>().Subscribe(this);
			}
			else if (HouseType == HouseType.Leading)
			{
				House.GetFaction().Get<SystemFactionChangedEvent>().Subscribe(this);
			}
		}

		/// <summary>
		/// Checks both directions because each loop only finds one kind of mismatch: domain systems
		/// missing from the cache, then cached systems no longer in the domain.
		/// </summary>
		public void IntegrityCheck(IntegrityReport report)
		{
			if (House.GetHouseType() != HouseType)
			{
				report.AddFailure("Tracking the wrong house type for " + House + " (is " + HouseType + ", should be " +
				                  House.GetHouseType() + ")");
			}
			using (var systemsList = CoreDom.Traversal.GetSystems(House.GetDomain()))
			{
				for (int iSystem = 0; iSystem < systemsList.Count; iSystem++)
				{
					if (!Territory.Contains(systemsList[iSystem]))
					{
						report.AddFailure("Not tracking a member of " + House + "'s domain (" + systemsList[iSystem] + ")");
					}
				}
				for (int iSystem = 0; iSystem < Territory.Count; iSystem++)
				{
					if (!systemsList.Contains(Territory[iSystem]))
					{
						report.AddFailure("Tracking an extra system as a member of " + House + "'s domain (" + Territory[iSystem] +
						                  ")");
					}
				}
			}
		}

		/// <summary>
		/// Unsubscribes from the previous domain's event before subscribing to the new one, so at
		/// most one system-level event stays attached. The code relies on the enum's numeric order:
		/// a decrease prunes Territory, an increase adds the new domain's systems, and an equal
		/// type does neither.
		/// </summary>
		void IEntityEventSubscriber<HouseTypeChangedEventArgs>.HandleEvent(Entity entity, HouseTypeChangedEventArgs eventArgs)
		{
			if (eventArgs.PrevHouseType == HouseType.Archon)
			{
				eventArgs.PrevDomain.Get<SystemLeagueChangedEvent>().Unsubscribe(this);
			}
			else if (eventArgs.PrevHouseType == HouseType.Leading)
			{
				eventArgs.PrevDomain.Get<SystemFactionChangedEvent>().Unsubscribe(this);
			}
			if (eventArgs.NewHouseType == HouseType.Archon)
			{
				eventArgs.NewDomain.Get<SystemLeagueChangedEvent>().Subscribe(this);
			}
			else if (eventArgs.NewHouseType == HouseType.Leading)
			{
				eventArgs.NewDomain.Get<SystemFactionChangedEvent>().Subscribe(this);
			}
			HouseType = eventArgs.NewHouseType;
			// Pruning is skipped when nothing is cached, since there would be nothing to remove.
			if (eventArgs.PrevHouseType > eventArgs.NewHouseType && Territory.Count > 0)
			{
				TestRemovals(eventArgs.NewDomain);
			}
			else if (eventArgs.NewHouseType > eventArgs.PrevHouseType)
			{
				TestAdditions(eventArgs.NewDomain);
			}
		}

		void IEntityEventSubscriber<SystemFactionChangedEventArgs>.HandleEvent(Entity entity, SystemFactionChangedEventArgs eventArgs)
		{
			// A Leading house reacts only when its own faction is the old or new owner of the
			// system. Moves between two other factions are ignored.
			if (HouseType == HouseType.Leading)
			{
				var faction = House.GetFaction();
				if (faction == eventArgs.PrevFaction)
				{
					TriggerSingleRemoval(eventArgs.StarSystem);
				}
				else if (faction == eventArgs.NewFaction)
				{
					TriggerSingleAddition(eventArgs.StarSystem);
				}
			}
		}

		void IEntityEventSubscriber<SystemLeagueChangedEventArgs>.HandleEvent(Entity entity, SystemLeagueChangedEventArgs eventArgs)
		{
			// Same rule as the faction handler, applied to the house's league when it is an
			// Archon.
			if (HouseType == HouseType.Archon)
			{
				var league = House.GetLeague();
				if (league == eventArgs.PrevLeague)
				{
					TriggerSingleRemoval(eventArgs.StarSystem);
				}
				else if (league == eventArgs.NewLeague)
				{
					TriggerSingleAddition(eventArgs.StarSystem);
				}
			}
		}

		/// <summary>
		/// Walks backwards so that RemoveAt does not shift entries that have not been checked yet.
		/// An event is published only if at least one system was removed.
		/// </summary>
		private void TestRemovals(Entity newDomain)
		{
			using (var removedSystemList = PooledList<StarSystem>.Get(Territory.Count))
			{
				for (int iSystem = Territory.Count - 1; iSystem >= 0; iSystem--)
				{
					if (!CoreDom.Traversal.IsMemberOf(newDomain, Territory[iSystem]))
					{
						removedSystemList.Add(Territory[iSystem]);
						Territory.RemoveAt(iSystem);
					}
				}
				if (removedSystemList.Count > 0)
				{
					using (var eventArgs = SubjectTerritoryChangedEventArgs.Get(House, removedSystemList, null))
					{
						Publish(eventArgs);
					}
				}
			}
		}

		/// <summary>
		/// Appends every system of the new domain that is not already cached. Unlike TestRemovals,
		/// this publishes even when the added list is empty.
		/// </summary>
		private void TestAdditions(Entity newDomain)
		{
			using (var addedSystemList = PooledList<StarSystem>.Get(115))
			{
				using (var newDomainSystemList = CoreDom.Traversal.GetSystems(newDomain))
				{
					for (int iSystem = 0; iSystem < newDomainSystemList.Count; iSystem++)
					{
						if (!Territory.Contains(newDomainSystemList[iSystem]))
						{
							addedSystemList.Add(newDomainSystemList[iSystem]);
							Territory.Add(newDomainSystemList[iSystem]);
						}
					}
					using (var eventArgs = SubjectTerritoryChangedEventArgs.Get(House, null, addedSystemList))
					{
						Publish(eventArgs);
					}
				}
			}
		}

		/// <summary>
		/// List.Remove does nothing if the system is absent, but the removal event is still
		/// published.
		/// </summary>
		private void TriggerSingleRemoval(StarSystem starSystem)
		{
			Territory.Remove(starSystem);
			using (var systemList = PooledList<StarSystem>.Get(1))
			{
				systemList.Add(starSystem);
				using (var eventArgs = SubjectTerritoryChangedEventArgs.Get(House, systemList, null))
				{
					Publish(eventArgs);
				}
			}
		}

		/// <summary>
		/// The Contains check keeps Territory free of duplicates. The addition event is published
		/// either way.
		/// </summary>
		private void TriggerSingleAddition(StarSystem starSystem)
		{
			if (!Territory.Contains(starSystem))
			{
				Territory.Add(starSystem);
			}
			using (var systemList = PooledList<StarSystem>.Get(1))
			{
				systemList.Add(starSystem);
				using (var eventArgs = SubjectTerritoryChangedEventArgs.Get(House, null, systemList))
				{
					Publish(eventArgs);
				}
			}
		}

	}

	/// <summary>
	/// Reusable argument object. Incoming lists are copied into internal lists, and subscribers see
	/// them only through read-only views. Callers pass null for the side that has no systems.
	/// </summary>
	internal class SubjectTerritoryChangedEventArgs : DisposablePooledObject
	{

		public House House { get; private set; }
		public IList<StarSystem> RemovedSystemList { get; private set; }
		public IList<StarSystem> AddedSystemList { get; private set; }

		private List<StarSystem> _RemovedSystemList = new List<StarSystem>();
		private List<StarSystem> _AddedSystemList = new List<StarSystem>();

		public static SubjectTerritoryChangedEventArgs Get(House house, IList<StarSystem> removedSystemList, IList<StarSystem> addedSystemList)
		{
			var eventArgs = Get<SubjectTerritoryChangedEventArgs>(() => new SubjectTerritoryChangedEventArgs(), 128);
			eventArgs.House = house;
			eventArgs._RemovedSystemList.AddFromList(removedSystemList);
			eventArgs._AddedSystemList.AddFromList(addedSystemList);
			return eventArgs;
		}

		private SubjectTerritoryChangedEventArgs()
		{
			// The views are created once over the internal lists, so they stay valid across reuse
			// because those lists are cleared rather than replaced.
			RemovedSystemList = _RemovedSystemList.AsReadOnly();
			AddedSystemList = _AddedSystemList.AsReadOnly();
		}

		/// <summary>
		/// Clears the house and both lists so a reused instance starts empty and holds no
		/// references to entities.
		/// </summary>
		protected override void OnRelease()
		{
			base.OnRelease();
			House = null;
			_RemovedSystemList.Clear();
			_AddedSystemList.Clear();
		}

	}
}
