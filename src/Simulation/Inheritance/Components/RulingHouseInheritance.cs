/*
 * Each ruling house keeps a cached copy of its natural line of succession, and its Heir is the
 * first entry. Every character in the line is mirrored into their CharacterInheritance.
 * RefreshCache rebuilds the line from InheritanceDom only when the house is ruling and has a legal
 * head; otherwise the line is empty and there is no heir. A refresh runs on start, when the legal
 * head changes, when the home system changes, when the home system's ruling house changes, and
 * when CharacterInheritance asks for one. On disable, the house is removed from its heir and from
 * every character in the cached line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using Telmetra.StarDynasties.Engine.Diagnostics;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Inheritance;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Core.Events;
using Telmetra.StarDynasties.Engine.Utility;


namespace Telmetra.StarDynasties.Engine.Simulation.Inheritance.Components
{
	[AttachOnEnable(typeof(House))]
	[DetachOnDisable(true)]
    internal class RulingHouseInheritance : HouseComponent, IIntegrityChecker, 
		IEntityEventSubscriber<LegalHeadChangedEventArgs>, IEntityEventSubscriber<HouseHomeSystemChangedEventArgs>, IEntityEventSubscriber<RulingHouseChangedEventArgs>
    {
		private static readonly ILog Log = LogManager.GetLogger(typeof(RulingHouseInheritance));

		private List<Character> _NaturalLineOfSuccession = new List<Character>();
		public Character Heir { get; private set; }
		public IList<Character> NaturalLineOfSuccession { get; private set; }

		private PersonalDom PersonalDom;
		private RolesDom RolesDom;
		private InheritanceDom InheritanceDom;

		public override void OnAttach()
		{
			this.PersonalDom = Game.Domains.Get<PersonalDom>();
			this.RolesDom = Game.Domains.Get<RolesDom>();
			this.InheritanceDom = Game.Domains.Get<InheritanceDom>();

			this.NaturalLineOfSuccession = _NaturalLineOfSuccession.AsReadOnly();
		}

		public override void OnStart()
		{
			House.Get<LegalHeadChangedEvent>().Subscribe(this);
			House.Get<HouseHomeSystemChangedEvent>().Subscribe(this);
			// Only the current home system is subscribed to. The home-system event handler moves
			// this subscription from the previous system to the new one.
			if (House.HomeSystem != null)
			{
				House.HomeSystem.Get<RulingHouseChangedEvent>().Subscribe(this);
			}

			RefreshCache();
		}

		/// <summary>
		/// The heir is removed first, then each member of the line, so no character keeps tracking
		/// this house after the component is disabled.
		/// </summary>
		public override void OnDisable()
		{
			if (Heir != null)
			{
				Heir.Get<CharacterInheritance>().RemoveHouseWhereHeir(House);
				Heir = null;
			}
			for (int i = 0; i < _NaturalLineOfSuccession.Count; i++)
			{
				_NaturalLineOfSuccession[i].Get<CharacterInheritance>().RemoveHouse(House);
			}
			_NaturalLineOfSuccession.Clear();
		}

		#region "Diagnostics"

		public void IntegrityCheck(IntegrityReport report)
		{
			if (Heir != null)
			{
				if (!Heir.IsEnabled)
				{
					report.AddFailure(House.ToString() + "'s tracked heir is actually disabled");
				}
				else if (!Heir.Get<CharacterInheritance>().RulingHouseWhereHeirList.Contains(House))
				{
					report.AddFailure(House.ToString() + "'s tracked heir (" + Heir.ToString() + " does not track their inheritance to the house");
				}
			}

			// The line is recomputed from scratch and compared in order with the cache. Each
			// member must then list the house, and only the member at index 0 may track it as
			// heir.
			using (PooledList<Character> naturalLineOfSuccession = PooledList<Character>.Get(64))
			{
				if (House.IsRuling() && House.LegalHead != null)
				{
					InheritanceDom.AppendNaturalLineOfSuccession(House, naturalLineOfSuccession);
				}

				if (!_NaturalLineOfSuccession.HasSameContentsOrdered(naturalLineOfSuccession))
				{
					report.AddFailure(House.ToString() + "'s cached line of succession (" + _NaturalLineOfSuccession.ToSeriesSentencePart() + ") no longer matches actual (" + naturalLineOfSuccession.ToSeriesSentencePart() + ")");
				}

				for (int i = 0; i < naturalLineOfSuccession.Count; i++)
				{
					var characterInheritance = naturalLineOfSuccession[i].Get<CharacterInheritance>();
					if (!characterInheritance.RulingHouseList.Contains(House))
					{
						report.AddFailure(naturalLineOfSuccession[i].ToString() + " is not tracking that they are in the line of succession for " + House);
					}
					if (i > 0 && characterInheritance.RulingHouseWhereHeirList.Contains(House))
					{
						report.AddFailure(naturalLineOfSuccession[i].ToString() + " is mistakenly being tracked as the heir for " + House
							+ " (actual line: " + naturalLineOfSuccession.ToSeriesSentencePart()+ ")");
					}
				}
			}
		}

		#endregion

		#region "Events"

		public void HandleEvent(Entity entity, LegalHeadChangedEventArgs eventArgs)
		{
			RefreshCache();
		}

		public void HandleEvent(Entity entity, HouseHomeSystemChangedEventArgs eventArgs)
		{
			if (eventArgs.PrevHomeSystem != null)
			{
				eventArgs.PrevHomeSystem.Get<RulingHouseChangedEvent>().Unsubscribe(this);
			}
			if (eventArgs.NewHomeSystem != null)
			{
				eventArgs.NewHomeSystem.Get<RulingHouseChangedEvent>().Subscribe(this);
			}

			RefreshCache();
		}

		public void HandleEvent(Entity entity, RulingHouseChangedEventArgs eventArgs)
		{
			RefreshCache();
		}
		#endregion

		/// <summary>
		/// The heir is updated first. After that, each character left in the old cache once
		/// RemovePresentIn has run gets RemoveHouse. Finally the cache is refilled from the new
		/// line, and every member gets AddHouse, which ignores houses it already lists.
		/// </summary>
		public void RefreshCache()
		{
			Character foundHeir = null;

			using (PooledList<Character> naturalLineOfSuccession = PooledList<Character>.Get(128))
			{
				if (House.IsRuling() && House.LegalHead != null)
				{
					InheritanceDom.AppendNaturalLineOfSuccession(House, naturalLineOfSuccession);
					if (naturalLineOfSuccession.Count > 0)
					{
						foundHeir = naturalLineOfSuccession[0];
					}
				}

				// The old heir's entry is removed before the new heir's entry is added. Heir is
				// assigned last, and only when the heir actually changed.
				if (foundHeir != Heir)
				{
					if (Log.IsDebugEnabled)
					{
						Log.Debug("Identified that the natural legal heir for " + House + " has become " + foundHeir + " (was " + Heir + ")");
					}

					if (Heir != null)
					{
						Heir.Get<CharacterInheritance>().RemoveHouseWhereHeir(House);
					}
					if (foundHeir != null)
					{
						foundHeir.Get<CharacterInheritance>().AddHouseWhereHeir(House);
					}

					Heir = foundHeir;
				}

				MemoryHelper.RemovePresentIn(_NaturalLineOfSuccession, naturalLineOfSuccession);

				for (int i = 0; i < _NaturalLineOfSuccession.Count; i++)
				{
					_NaturalLineOfSuccession[i].Get<CharacterInheritance>().RemoveHouse(House);
				}
				_NaturalLineOfSuccession.Clear();
				MemoryHelper.AddFromList(_NaturalLineOfSuccession, naturalLineOfSuccession);
				for (int i = 0; i < _NaturalLineOfSuccession.Count; i++)
				{
					_NaturalLineOfSuccession[i].Get<CharacterInheritance>().AddHouse(House);	   
				}
			}
		}
	}
}
