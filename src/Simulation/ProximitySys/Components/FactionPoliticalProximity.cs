/*
 * Keeps a lazily rebuilt cache of the factions that are politically nearby to one faction. These
 * are its own nearby factions, the league's nearby factions while it is the master faction, and
 * the master faction of each of those. Any league, master-faction or nearby-list change clears the
 * cache, drops the subscriptions made during the last rebuild, and publishes a possible-change
 * event both on this component and on the proximity domain. The next read through NearbyFactions
 * or IsNearbyTo rebuilds the cache and resubscribes to the league and master-faction events of
 * every cached faction. IntegrityCheck recomputes the expected set on its own and reports any
 * difference or missing subscription.
 */
using System;
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Diagnostics;
using log4net;
using Telmetra.StarDynasties.Engine.Utility;
using Telmetra.StarDynasties.Engine.ProximitySys;
using Telmetra.StarDynasties.Engine.Simulation.ProximitySys.Events;
using Telmetra.StarDynasties.Engine.Simulation.Core.Events;
using Telmetra.StarDynasties.Engine.Simulation.ProximitySys.Components;

namespace Telmetra.StarDynasties.Engine.Simulation.ProximitySys.Components
{
	/// <summary>
    /// Represents politically important nearby factions.  This includes the 'base' nearby factions, and those nearby factions
    /// of the master league - if it is a master faction.
    /// </summary>
    [AttachOnEnable(typeof(Faction), false)]
    [DetachOnDisable(true)]
    class FactionPoliticalProximity : EntityEvent<PoliticallyNearbyFactionsPossibleChangeEventArgs>, IIntegrityChecker,
        IEntityEventSubscriber<FactionLeagueChangedEventArgs>, IEntityEventSubscriber<MasterFactionChangedEventArgs>,
        IEntityEventSubscriber<NearbyFactionsOfFactionChangedEventArgs>, IEntityEventSubscriber<NearbyFactionsOfLeagueChangedEventArgs>
    {
		private static readonly ILog Log = LogManager.GetLogger(typeof(FactionPoliticalProximity));
        private VisibilityDom VisibilityDom;
		private ProximityDom ProximityDom;
        private FactionProximity FactionProximity;
        private LeagueProximity LeagueProximity;
        /// <summary>
        /// NearbySet gives deduplication and fast membership for IsNearbyTo, while NearbyList keeps
        /// insertion order for enumeration; the two are filled together and hold the same factions.
        /// </summary>
        private HashSet<Faction> NearbySet = new HashSet<Faction>();
        private List<Faction> NearbyList = new List<Faction>();
        /// <summary>
        /// Starts false so the first read rebuilds; InvalidateCache sets it false and ValidateCache
        /// sets it true after a rebuild.
        /// </summary>
        private bool IsCacheValid = false;

        /// <summary>
        /// Convenience property, returns the list of politically nearby factions.
        /// </summary>
        public IEnumerable<Faction> NearbyFactions
        {
            // The returned sequence is the live internal list, which the next rebuild clears and
            // refills in place.
            get { ValidateCache();	return NearbyList; }
        }
		/// <summary>
		/// Convenience method which returns the entity as a Faction typed object
		/// </summary>
		private Faction Faction
		{
			get { return Entity as Faction; }
		}

        public override void OnAttach()
        {
            VisibilityDom = Game.Domains.Get<VisibilityDom>();
			// ProximityDom must be set here because OnStart calls InvalidateCache, which publishes
			// on it.
			ProximityDom = Game.Domains.Get<ProximityDom>();
        }

        public override void OnStart()
        {
            // FactionProximity has to be set before InvalidateCache runs, since any later
            // ValidateCache reads its NearbyFactionList.
            FactionProximity = Faction.Get<FactionProximity>();
            Faction.Get<FactionLeagueChangedEvent>().Subscribe(this);
            Faction.Get<MasterFactionChangedEvent>().Subscribe(this);
            Faction.Get<NearbyFactionsOfFactionChangedEvent>().Subscribe(this);
            // The league's nearby-change event is only followed while this faction is master,
            // matching the extra list that ValidateCache merges in that case.
            if (Faction.IsMasterFaction())
            {
                LeagueProximity = Faction.League.Get<LeagueProximity>();
                Faction.League.Get<NearbyFactionsOfLeagueChangedEvent>().Subscribe(this);
            }
            InvalidateCache();
        }
        public void HandleEvent(Entity entity, FactionLeagueChangedEventArgs eventArgs)
        {
			InvalidateCache();
			// This handler also fires for nearby factions subscribed in AddNearbyFaction; only
			// when this faction itself left a league is the old league's subscription dropped.
			if (eventArgs.Faction == Faction && eventArgs.PrevLeague != null)
			{
				eventArgs.PrevLeague.Get<NearbyFactionsOfLeagueChangedEvent>().Unsubscribe(this);
			}
        }

        public void HandleEvent(Entity entity, MasterFactionChangedEventArgs eventArgs)
        {
			InvalidateCache();
            //if was master faction and become different faction, then is curr faction
            if (eventArgs.PrevMasterFaction == Faction)
            {
                // After losing master status the league's nearby changes stop mattering;
                // LeagueProximity is left set but is only read while IsMasterFaction holds.
                eventArgs.League.Get<NearbyFactionsOfLeagueChangedEvent>().Unsubscribe(this);
            }
            else if (eventArgs.NewMasterFaction == Faction)
            {
                //else if become master faction
                Faction.League.Get<NearbyFactionsOfLeagueChangedEvent>().Subscribe(this);
				// Stored so ValidateCache and IntegrityCheck can read the league's nearby list.
				LeagueProximity = Faction.League.Get<LeagueProximity>();
            }
        }
        public void HandleEvent(Entity entity, NearbyFactionsOfFactionChangedEventArgs eventArgs)
        {
			InvalidateCache();
        }

        public void HandleEvent(Entity entity, NearbyFactionsOfLeagueChangedEventArgs eventArgs)
        {
            InvalidateCache();
        }
		public void IntegrityCheck(IntegrityReport report)
		{
			// Rebuilds first so the comparison below runs against an up-to-date cache rather than
			// a stale one.
			ValidateCache();
			HashSet<Faction> expectedSet = new HashSet<Faction>();
			Character leader = this.Faction.GetCurrentLeader();
			foreach (Faction nearbyFaction in FactionProximity.NearbyFactionList)
			{
				expectedSet.Add(nearbyFaction);
				Faction masterFaction = nearbyFaction.GetMasterFaction();
				// Excludes this faction itself, the same rule AddNearbyFaction applies, so a
				// nearby faction whose master is this faction does not add it.
				if (masterFaction != null && masterFaction != Faction)
				{
					expectedSet.Add(masterFaction);
				}

				// Only factions in this faction's own nearby list are checked for visibility to
				// its current leader; league-derived entries are not.
				if (!VisibilityDom.IsVisibleTo(nearbyFaction, leader))
				{
					report.AddFailure(this.Faction + " is politically nearby to " + nearbyFaction + " but "  + Faction.GetCurrentLeader() + " does not know " + nearbyFaction.GetLegalLeader() + (nearbyFaction.GetActingLeader() == null ? "" : " or " + nearbyFaction.GetActingLeader()));
				}
			}
			if (Faction.IsMasterFaction())
			{
				foreach (Faction nearbyFaction in LeagueProximity.NearbyFactionList)
				{
					expectedSet.Add(nearbyFaction);
					Faction masterFaction = nearbyFaction.GetMasterFaction();
					if (masterFaction != null && masterFaction != Faction)
					{
						expectedSet.Add(masterFaction);
					}
				}
			}
			foreach (Faction faction in expectedSet)
			{
				if (!NearbySet.Contains(faction))
				{
					report.AddFailure("Political Proximity Cache for " + Faction + " does not contain " + faction);
				}
			}
			foreach (Faction faction in NearbySet)
			{
				if (!expectedSet.Contains(faction))
				{
					report.AddFailure("Political Proximity Cache for " + Faction + " should not contain " + faction);
				}
				// Each cached faction must carry the subscriptions made in AddNearbyFaction, or a
				// league or master change there would not invalidate this cache.
				if (!faction.Get<FactionLeagueChangedEvent>().IsSubscribed(this))
				{
					report.AddFailure("Political Proximity Cache for " + Faction + " is not subscribed to FactionLeagueChangedEvent of " + faction);
				}
				if (!faction.Get<MasterFactionChangedEvent>().IsSubscribed(this))
				{
					report.AddFailure("Political Proximity Cache for " + Faction + " is not subscribed to MasterFactionChangedEvent of " + faction);
				}
			}
		}

        /// <summary>
        /// Returns whether the given faction is politically nearby, answered from the cache.
        /// </summary>
        /// <param name="faction"></param>
        /// <returns></returns>
        public bool IsNearbyTo(Faction faction)
        {
            ValidateCache();
            return NearbySet.Contains(faction);
        }

        private void InvalidateCache()
        {
			if (Log.IsDebugEnabled)
			{
				Log.Debug("Invalidating cache for " + Faction);
			}
            IsCacheValid = false;
            // Runs before anything clears NearbyList, so the factions from the last rebuild are
            // still there to unsubscribe from.
            UnsubscribeFromAllOtherEvents();
            // The pooled args are released when the using block ends, and the same instance is
            // published first to this component's subscribers, then to the domain-wide event.
            using (PoliticallyNearbyFactionsPossibleChangeEventArgs eventArgs = PoliticallyNearbyFactionsPossibleChangeEventArgs.Get(Faction))
            {
                this.Publish(eventArgs);
				ProximityDom.PoliticallyNearbyFactionsPossibleChangeEvent.Publish(eventArgs);
            }
        }

        private void ValidateCache()
        {
            if (!IsCacheValid)
            {
                NearbySet.Clear();
                NearbyList.Clear();
                // A disabled component rebuilds to an empty cache and marks it valid, so queries
                // return false or nothing without reading any proximity component.
                if (this.IsEnabled)
                {
                    foreach (Faction nearby in FactionProximity.NearbyFactionList)
                    {
                        AddNearbyFaction(nearby);
                    }
                    if (Faction.IsMasterFaction())
                    {
                        foreach (Faction nearby in LeagueProximity.NearbyFactionList)
                        {
                            AddNearbyFaction(nearby);
                        }
                    }
                }
				if (Log.IsDebugEnabled)
				{
					Log.Debug("Cache for " + Faction + "(" + Faction.ID + ") regenerated: " + NearbyList.ToSeriesSentencePart());
				}
                IsCacheValid = true;
            }
        }
        /// <summary>
        /// Unsubscribes from the events of all cached nearby factions, so we are not notified by factions
        /// that may no longer be nearby.
        /// </summary>
        private void UnsubscribeFromAllOtherEvents()
        {
            for (int i = 0; i < NearbyList.Count; i++)
            {
                // Disabled factions are skipped here, so their subscriptions are left as they are.
                if (NearbyList[i].IsEnabled)
                {
                    NearbyList[i].Get<FactionLeagueChangedEvent>().UnsubscribeSafe(this);
                    NearbyList[i].Get<MasterFactionChangedEvent>().UnsubscribeSafe(this);
                }
            }
        }

        private void AddNearbyFaction(Faction nearbyFaction)
        {
            // HashSet.Add returns false for a duplicate, so a faction reached twice is added and
            // subscribed once; with A and B both nearby and both mastered by M, M is added after A
            // and skipped after B.
            if (NearbySet.Add(nearbyFaction))
            {
                NearbyList.Add(nearbyFaction);
                nearbyFaction.Get<FactionLeagueChangedEvent>().SubscribeSafe(this);
                nearbyFaction.Get<MasterFactionChangedEvent>().SubscribeSafe(this);
                Faction masterFaction = nearbyFaction.GetMasterFaction();
                // The master is added one level deep only; its own master is not followed.
                if (masterFaction != null && masterFaction != Faction && NearbySet.Add(masterFaction))
                {
                    NearbyList.Add(masterFaction);
                    masterFaction.Get<FactionLeagueChangedEvent>().SubscribeSafe(this);
                    masterFaction.Get<MasterFactionChangedEvent>().SubscribeSafe(this);
                }
            }
        }
    }
}
