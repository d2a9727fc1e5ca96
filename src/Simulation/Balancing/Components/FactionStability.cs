/*
 * Tracks how long a faction has been active and how often it changed systems or leagues, for the
 * balancing report. OnAttach creates the period list. OnStart opens a period at the current time
 * and subscribes to both change events, and OnDisable closes the last open period. GetTicksActive
 * sums the period lengths, measuring an open period up to the current tick.
 */
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Core.Events;

using System.Collections.Generic;
using System.Linq;

namespace Telmetra.StarDynasties.Engine.Simulation.Balancing.Components
{
	[AttachOnCreate(typeof(Faction), false)]
	class FactionStability : FactionComponent,
		IEntityEventSubscriber<SystemFactionChangedEventArgs>, IEntityEventSubscriber<FactionLeagueChangedEventArgs>
	{
		public int NumSystemChange { get; private set; }
		public int NumLeagueChange { get; private set; }
		/// <summary>
		/// A null EndTime marks a period that is still open.
		/// </summary>
		private class ActivePeriod
		{
			public WorldTime StartTime;
			public WorldTime EndTime;
		}
		private List<ActivePeriod> ActivePeriodList;

		public override void OnAttach()
		{
			ActivePeriodList = new List<ActivePeriod>();
		}

		public override void OnStart() {
			ActivePeriodList.Add(new ActivePeriod()
			{
				StartTime = Game.Galaxy.CurrentTime
			});

			Faction.Get<SystemFactionChangedEvent>().Subscribe(this);
			Faction.Get<FactionLeagueChangedEvent>().Subscribe(this);
		}

		public override void OnDisable()
		{
			// The period is closed only if it is still open, so a repeated disable does not move
			// its end time.
			if (ActivePeriodList.Count > 0 && ActivePeriodList[ActivePeriodList.Count - 1].EndTime == null)
			{
				ActivePeriodList[ActivePeriodList.Count - 1].EndTime = Game.Galaxy.CurrentTime;
			}
		}

		public void HandleEvent(Entity entity, SystemFactionChangedEventArgs eventArgs) {
			// Events arrive only after OnStart has subscribed, so the first period exists here.
			// Changes in the very tick the first period started are not counted.
			if (Game.Galaxy.CurrentTime.Tick != ActivePeriodList[0].StartTime.Tick) NumSystemChange++;
		}

		public void HandleEvent(Entity entity, FactionLeagueChangedEventArgs eventArgs) {
			if (Game.Galaxy.CurrentTime.Tick != ActivePeriodList[0].StartTime.Tick) NumLeagueChange++;
		}

		public int GetTicksActive()
		{
			// && binds before ||, so -1 comes back for an empty list or a single period whose
			// start IsTheSameAs its end. Example: closed periods 10–50 and 80–90 give 40 + 10 = 50
			// ticks.
			if (ActivePeriodList.Count == 0 || ActivePeriodList.Count == 1 && ActivePeriodList[0].StartTime.IsTheSameAs(ActivePeriodList[0].EndTime)) return -1;

			return ActivePeriodList.Sum(p => (p.EndTime == null ? Game.Galaxy.CurrentTime.Tick : p.EndTime.Tick) - p.StartTime.Tick);
		}
	}
}
