/*
 * Keeps, for one star system, the star systems, factions and leagues it counts as nearby, each
 * held twice: as a pooled list for ordered, indexed access and as a hash set for fast membership
 * tests. Callers push whole replacement lists through the ClearAndCopy methods. Each method does
 * nothing when the contents are unchanged; otherwise it rebuilds the list and set together. Only
 * the system version publishes change events. OnAttach must run first, since it builds the
 * read-only wrappers and masked views and looks up the event and domain they rely on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.Diagnostics;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.ProximitySys.Events;
using Telmetra.StarDynasties.Engine.Utility;
using log4net;
using Telmetra.StarDynasties.Engine.Simulation.ProximitySys;
namespace Telmetra.StarDynasties.Engine.ProximitySys {
	
	[AttachOnCreate(typeof(StarSystem), false)]
	internal class StarProximity : StarSystemComponent, IProximityChecker, IIntegrityChecker {
		
		//Static fields.
		private static readonly ILog Log = LogManager.GetLogger(typeof(StarProximity));
		
		//Member fields.
		private readonly HashSet<StarSystem> NearbySystemSet = new HashSet<StarSystem>();
		/// <summary>
		/// Kept in step with NearbySystemSet: the list supplies order and indexing, the set answers
		/// IsNearbyTo.
		/// </summary>
		private readonly Memory.Collections.PooledEnumeratorList<StarSystem> _NearbySystemList = new Memory.Collections.PooledEnumeratorList<StarSystem>(16);
		/// <summary>
		/// Read-only wrapper over _NearbySystemList, assigned in OnAttach, so it is null until the
		/// component is attached.
		/// </summary>
		public IList<StarSystem> NearbySystemList { get; private set; }
		
		private readonly HashSet<Faction> NearbyFactionSet = new HashSet<Faction>();
		private readonly Memory.Collections.PooledEnumeratorList<Faction> _NearbyFactionList = new Memory.Collections.PooledEnumeratorList<Faction>(8);
		public IList<Faction> NearbyFactionList { get; private set; }
		
		private readonly HashSet<League> NearbyLeagueSet = new HashSet<League>();
		private readonly Memory.Collections.PooledEnumeratorList<League> _NearbyLeagueList = new Memory.Collections.PooledEnumeratorList<League>(8);
		public IList<League> NearbyLeagueList { get; private set; }
		
		/// <summary>
		/// Fetched from the owning star system in OnAttach; ClearAndCopyNearbySystems publishes on
		/// it before the domain-wide event.
		/// </summary>
		private NearbySystemsOfSystemChangedEvent NearbySystemsOfSystemChangedEvent;
		private ProximityDom ProximityDom;
		
		/// <summary>
		/// Masked view of nearby factions: Fill derives its masked contents from the masked nearby
		/// systems, while unmasked reads go straight to the component's faction list and set.
		/// </summary>
		private class MaskedNearbyFactions : MaskedNearby<Faction> {
			
			//Member fields.
			private readonly StarProximity StarProximity;
			
			protected override int CountUnmasked {
				get { return StarProximity._NearbyFactionList.Count; }
			}
			
			//Constructors.
			public MaskedNearbyFactions(Game game, StarProximity starProximity) :
				base(game) {
				StarProximity = starProximity;
			}
			
			//Methods.
			protected override void Fill(IList<Faction> maskedList) {
				// Each masked nearby system that has a StarSystemCore contributes its masked
				// faction once. Null factions are skipped, and duplicates are dropped by a linear
				// Contains on the list, so three systems owned by one faction yield a single
				// entry.
				for (int i=0; i<StarProximity.MaskedNearbySystemList.Count; i++) {
					StarSystemCore starSystem = StarProximity.MaskedNearbySystemList[i].Get<StarSystemCore>();
					if (starSystem!=null) {
						Faction faction = starSystem.MaskedFaction.Value;
						if (faction!=null && !maskedList.Contains(faction)) maskedList.Add(faction);
					}
				}
			}
			
			protected override Faction GetValueUnmasked(int index) { return StarProximity._NearbyFactionList[index]; }
			protected override bool ContainsUnmasked(Faction item) { return StarProximity.NearbyFactionSet.Contains(item); }
			
		}
		
		private class MaskedNearbyLeagues : MaskedNearby<League> {
			
			//Member fields.
			private readonly StarProximity StarProximity;
			
			protected override int CountUnmasked {
				get { return StarProximity._NearbyLeagueList.Count; }
			}
			
			//Constructors.
			public MaskedNearbyLeagues(Game game, StarProximity starProximity) :
				base(game) {
				StarProximity = starProximity;
			}
			
			//Methods.
			protected override void Fill(IList<League> maskedList) {
				for (int i=0; i<StarProximity.MaskedNearbySystemList.Count; i++) {
					StarSystemCore starSystem = StarProximity.MaskedNearbySystemList[i].Get<StarSystemCore>();
					if (starSystem!=null) {
						// The league comes from a masked traversal of the system's masked faction,
						// and a null result is skipped.
						League league = CoreDom.MaskedTraversal.GetLeague(starSystem.MaskedFaction.Value);
						if (league!=null && !maskedList.Contains(league)) maskedList.Add(league);
					}
				}
			}
			
			/// <summary>
			/// Reads through the read-only NearbyLeagueList wrapper, so it depends on OnAttach
			/// having run.
			/// </summary>
			protected override League GetValueUnmasked(int index) { return StarProximity.NearbyLeagueList[index]; }
			protected override bool ContainsUnmasked(League item) { return StarProximity.NearbyLeagueSet.Contains(item); }
			
		}
		
		/// <summary>
		/// Assigned the pooled system list itself in OnAttach, so masked and unmasked nearby
		/// systems are the same object.
		/// </summary>
		public IList<StarSystem> MaskedNearbySystemList { get; private set; }
		public IList<Faction> MaskedNearbyFactionList { get; private set; }
		public IList<League> MaskedNearbyLeagueList { get; private set; }
		
		//Methods.
		public override void OnAttach() {
			// Wrappers are built here rather than in field initialisers, so queries and
			// ClearAndCopy calls made before OnAttach find null references.
			NearbySystemList = _NearbySystemList.AsReadOnly();
			NearbyFactionList = _NearbyFactionList.AsReadOnly();
			NearbyLeagueList = _NearbyLeagueList.AsReadOnly();
			
			ProximityDom = Game.Domains.Get<ProximityDom>();
			NearbySystemsOfSystemChangedEvent = StarSystem.Get<NearbySystemsOfSystemChangedEvent>();
			
			MaskedNearbySystemList = _NearbySystemList;
			MaskedNearbyFactionList = new MaskedNearbyFactions(Game, this);
			MaskedNearbyLeagueList = new MaskedNearbyLeagues(Game, this);
		}
		
		#region IIntegrityChecker implementation
		void IIntegrityChecker.IntegrityCheck(IntegrityReport report) {
			StarSystem starSystem = Entity as StarSystem;
			// Symmetry check: every nearby system must list this system back in its own
			// StarProximity, which each neighbour is expected to have.
			for (int i=0; i<_NearbySystemList.Count; i++)
				if (!_NearbySystemList[i].Get<StarProximity>()._NearbySystemList.Contains(starSystem))
					report.AddFailure(starSystem+" tracks "+_NearbySystemList[i]+" as nearby, but the latter doesn't");
			// Disabled factions fail outright; an enabled faction must report proximity back
			// unless it owns this system, which is exempt.
			foreach (Faction f in _NearbyFactionList) {
				if (!f.IsEnabled)
					report.AddFailure(StarSystem+" tracks "+f+" as nearby, but the latter is disabled");
				else if (starSystem.Faction!=f && !f.Get<FactionProximity>().IsNearbyTo(starSystem))
					report.AddFailure(StarSystem+" tracks "+f+" as nearby, but the latter doesn't");
			}
		}
		#endregion
		
		public void ClearAndCopyNearbySystems(IList<StarSystem> nearbySystemList) {
			// The guard skips the rebuild, the logging and the event publication when the new
			// contents match the current ones.
			if (!ExtraCollections.HasSameContents(_NearbySystemList, nearbySystemList)) {
				// The added and removed parts are computed against NearbySystemSet before it is
				// cleared, so this logging must stay ahead of the Clear calls.
				if (Log.IsDebugEnabled)
					Log.Debug(StarSystem+" is now nearby to ("+ExtraText.ToSeriesSentencePart(nearbySystemList)+") added:["+ExtraText.ToSeriesSentencePart(nearbySystemList.Except(NearbySystemSet))+"] removed:["+ExtraText.ToSeriesSentencePart(NearbySystemSet.Except(nearbySystemList))+"]");
				// List and set are cleared and refilled together so that IsNearbyTo and indexed
				// access agree; a duplicate in the input appears twice in the list but only once
				// in the set.
				_NearbySystemList.Clear();
				NearbySystemSet.Clear();
				for (int i=0; i<nearbySystemList.Count; i++) {
					_NearbySystemList.Add(nearbySystemList[i]);
					NearbySystemSet.Add(nearbySystemList[i]);
				}
				// The pooled args object is disposed when the using block ends, so it lives only
				// for the two Publish calls.
				using (NearbySystemsOfSystemChangedEventArgs args = NearbySystemsOfSystemChangedEventArgs.Get(StarSystem, nearbySystemList)) {
					NearbySystemsOfSystemChangedEvent.Publish(args);
					ProximityDom.NearbySystemsOfSystemChangedEvent.Publish(args);
				}
			}
		}
		
		/// <summary>
		/// Same rebuild as for systems, but no event is published when nearby factions change.
		/// </summary>
		public void ClearAndCopyNearbyFactions(IList<Faction> nearbyFactionList) {
			if (!ExtraCollections.HasSameContents(_NearbyFactionList, nearbyFactionList)) {
				if (Log.IsDebugEnabled)
					Log.Debug(StarSystem+" is now nearby to F ("+ExtraText.ToSeriesSentencePart(nearbyFactionList)+") added:["+ExtraText.ToSeriesSentencePart(nearbyFactionList.Except(NearbyFactionSet))+"] removed:["+ExtraText.ToSeriesSentencePart(NearbyFactionSet.Except(nearbyFactionList))+"]");
				_NearbyFactionList.Clear();
				NearbyFactionSet.Clear();
				for (int i=0; i<nearbyFactionList.Count; i++) {
					_NearbyFactionList.Add(nearbyFactionList[i]);
					NearbyFactionSet.Add(nearbyFactionList[i]);
				}
			}
		}
		
		public void ClearAndCopyNearbyLeagues(IList<League> nearbyLeagueList) {
			if (!ExtraCollections.HasSameContents(_NearbyLeagueList, nearbyLeagueList)) {
				if (Log.IsDebugEnabled)
					Log.Debug(StarSystem+" is now nearby to L ("+ExtraText.ToSeriesSentencePart(nearbyLeagueList)+") added:["+ExtraText.ToSeriesSentencePart(nearbyLeagueList.Except(NearbyLeagueSet))+"] removed:["+ExtraText.ToSeriesSentencePart(NearbyLeagueSet.Except(nearbyLeagueList))+"]");
				_NearbyLeagueList.Clear();
				NearbyLeagueSet.Clear();
				for (int i=0; i<nearbyLeagueList.Count; i++) {
					_NearbyLeagueList.Add(nearbyLeagueList[i]);
					NearbyLeagueSet.Add(nearbyLeagueList[i]);
				}
			}
		}
		
		/// <summary>
		/// Unmasked checks are hash-set lookups kept current by the ClearAndCopy methods.
		/// </summary>
		public bool IsNearbyTo(StarSystem starSystem) { return NearbySystemSet.Contains(starSystem); }
		public bool IsNearbyTo(Faction faction) { return NearbyFactionSet.Contains(faction); }
		public bool IsNearbyTo(League league) { return NearbyLeagueSet.Contains(league); }
		
		/// <summary>
		/// Masked checks go through the masked lists; for systems this is a linear Contains on the
		/// pooled list.
		/// </summary>
		public bool IsNearbyToMasked(StarSystem starSystem) { return MaskedNearbySystemList.Contains(starSystem); }
		public bool IsNearbyToMasked(Faction faction) { return MaskedNearbyFactionList.Contains(faction); }
		public bool IsNearbyToMasked(League league) { return MaskedNearbyLeagueList.Contains(league); }
		
	}
	
}
