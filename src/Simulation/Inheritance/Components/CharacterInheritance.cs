/*
 * Each character keeps two lists of ruling houses: the ones whose natural line of succession
 * includes them, and the ones where they are the heir. It also keeps a persisted history of the
 * periods it spent as heir. The RulingHouseInheritance component fills these lists through
 * AddHouse, RemoveHouse, AddHouseWhereHeir and RemoveHouseWhereHeir. When a house is added to or
 * removed from the heir list, the highest ranking heir house is recomputed and an event is
 * published on the component and on InheritanceDom. When the character starts, it asks the houses
 * of living, legal relatives to refresh their cached lines. When it is disabled, it refreshes its
 * listed houses until none of them lists it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Telmetra.StarDynasties.Engine.Diagnostics;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Utility;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Inheritance;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using log4net;

namespace Telmetra.StarDynasties.Engine.Simulation.Inheritance.Components
{
	/// <summary>
	/// The event this component publishes carries the character whose heir list changed. It fires
	/// once for each house gained or lost as heir, and never for changes to the line-of-succession
	/// list.
	/// </summary>
	[AttachOnCreate(typeof(Character))]
	[DetachOnDisable(false)]
	internal class CharacterInheritance : EntityEvent<CharacterHouseInheritanceChangedEventArgs>,
		IPersistable, IIntegrityChecker, IDebugGetDataFactory
	{
		private static ILog Log = LogManager.GetLogger(typeof(CharacterInheritance));

		private List<House> _RulingHouseList = new List<House>();
		/// <summary>
		/// This is a read-only view over _RulingHouseList, set in OnAttach, so it stays null until
		/// attach has run. The same holds for RulingHouseWhereHeirList.
		/// </summary>
		public IList<House> RulingHouseList { get; private set; }

		private List<House> _RulingHouseWhereHeirList = new List<House>();
		public IList<House> RulingHouseWhereHeirList { get; private set; }

		public House HighestRankingRulingHouseWhereHeir { get; private set; }

		private InheritanceDom InheritanceDom;
		private PersonalDom PersonalDom;
		private CoreDom CoreDom;

		private Character Character { get { return Entity as Character; } }

		#region "Persist"

		/// <summary>
		/// History is saved and loaded through this property. The setter copies the loaded sequence
		/// into a new List, so later Add calls and ToTime updates work on a mutable list.
		/// </summary>
		[PersistableProperty]
		private IEnumerable<HeirPeriod> HistoryPersistence
		{
			get { return History; }
			set { History = new List<HeirPeriod>(value); }
		}

		/// <summary>
		/// Each HeirPeriod records one span as heir of one house. A null ToTime means the span is
		/// still open.
		/// </summary>
		private class HeirPeriod : IPersistable
		{
			[PersistableField]
			public House House;
			[PersistableField]
			public WorldTime FromTime;
			[PersistableField]
			public WorldTime ToTime;

			public HeirPeriod(House house, WorldTime fromTime)
			{
				House = house;
				FromTime = fromTime;
			}

			public override string ToString()
			{
				return "{" + House.ToString() + "},{" + FromTime?.ToString() + "}->{" + ToTime?.ToString() + "}";
			}
		}

		/// <summary>
		/// IntegrityCheck expects exactly one open period for each house in
		/// _RulingHouseWhereHeirList, and no open period for any other house.
		/// </summary>
		private List<HeirPeriod> History = new List<HeirPeriod>();

		#endregion

		#region "Overridden Events"

		public override void OnAttach()
		{
			this.InheritanceDom = Game.Domains.Get<InheritanceDom>();
			this.PersonalDom = Game.Domains.Get<PersonalDom>();
			this.CoreDom = Game.Domains.Get<CoreDom>();

			// AsReadOnly wraps the backing lists rather than copying them, so the public views
			// show every later add and remove.
			this.RulingHouseList = _RulingHouseList.AsReadOnly();
			this.RulingHouseWhereHeirList = _RulingHouseWhereHeirList.AsReadOnly();
		}

		public override void OnStart()
		{
			if (Log.IsDebugEnabled)
			{
				Log.Debug(Character.ToString() + " enabled, testing to see if they are the heir to anything");
			}
			
			RecursivelyTestAncestor(Character.Father);
			RecursivelyTestAncestor(Character.Mother);

			TestSiblings(Character);
		}

		/// <summary>
		/// The houses of living, legal ancestors are refreshed. The walk continues through an
		/// ancestor's parents and siblings while that ancestor is alive or died no more than 200
		/// years before now. For example, a grandparent who died 150 years ago is walked past, but
		/// their own house is not refreshed because they are dead. An ancestor who died 250 years
		/// ago ends that branch.
		/// </summary>
		private void RecursivelyTestAncestor(Character ancestor)
		{
			if (ancestor != null)
			{
				if (Log.IsDebugEnabled)
				{
					Log.Debug("  - Testing ancestor " + ancestor + " (Alive=" + (ancestor.IsAlive() ? "TRUE" : "FALSE," + ancestor.DeathDate?.ToString()) + ")");
				}

				if (ancestor.IsAlive() && ancestor.IsLegal())
				{
					ancestor.House.Get<RulingHouseInheritance>().RefreshCache();
				}

				// The IsAlive check comes first, so DeathDate is only read for dead ancestors.
				if (ancestor.IsAlive() || (ancestor.DeathDate.Tick >= Game.Galaxy.CurrentTime.Tick - TimeDom.YearsToTicks(200)))
				{
					RecursivelyTestAncestor(ancestor.Father);
					RecursivelyTestAncestor(ancestor.Mother);

					TestSiblings(ancestor);
				}
			}
		}

		private void TestSiblings(Character character)
		{
			// The pooled sibling list is disposed by the using block once every sibling's house
			// has been refreshed.
			using (var siblings = PersonalDom.GetSiblings(character, false))
			{
				for (int i = 0; i < siblings.Count; i++)
				{
					if (Log.IsDebugEnabled)
					{
						Log.Debug("  - Testing sibling " + siblings[i] + " (Alive=" + (siblings[i].IsAlive() ? "TRUE" : "FALSE," + siblings[i].DeathDate?.ToString()) + ")");
					}

					if (siblings[i].IsAlive() && siblings[i].IsLegal())
					{
						siblings[i].House.Get<RulingHouseInheritance>().RefreshCache();
					}
				}
			}
		}

		public override void OnDisable()
		{
			// ToList takes a snapshot, because each RefreshCache can call RemoveHouse on this
			// character and change _RulingHouseList during the loop. The outer loop repeats until
			// no house lists the character.
			while (_RulingHouseList.Count > 0)
			{
				foreach (var house in _RulingHouseList.ToList())
				{
					house.Get<RulingHouseInheritance>().RefreshCache();
				}
			}
		}

		#endregion

		#region "Diagnostics"

		/// <summary>
		/// The whole check is skipped when the character has no house. Otherwise it checks three
		/// things: each heir house has exactly one open history period; each open period belongs to
		/// a house in the heir list; and each heir house is enabled and names this character as its
		/// Heir.
		/// </summary>
		public void IntegrityCheck(IntegrityReport report)
		{
			if (Character.House != null)
			{
				for (int i = 0; i < _RulingHouseWhereHeirList.Count; i++)
				{
					bool hasSeen = false;

					for (int j = 0; j < History.Count; j++)
					{
						if (History[j].House == _RulingHouseWhereHeirList[i]
							&& History[j].ToTime == null)
						{
							if (hasSeen)
							{
								report.AddFailure("Mismatch between History and RulingHouseList in " + this + ": list contains house that is contained multiple times opened in history");
							}
							else
							{
								hasSeen = true;
							}
						}
					}

					if (!hasSeen)
					{
						report.AddFailure("Mismatch between History and RulingHouseList in " + this + ": list contains house that is not found opened in history");
					}
				}

				for (int j = 0; j < History.Count; j++)
				{
					if (History[j].ToTime == null)
					{
						bool hasSeen = false;

						for (int i = 0; i < _RulingHouseWhereHeirList.Count; i++)
						{
							if (History[j].House == _RulingHouseWhereHeirList[i])
							{
								if (hasSeen)
								{
									report.AddFailure("Mismatch between History and RulingHouseList in " + this + ": history contains house that is contained multiple times opened in list");
								}
								else
								{
									hasSeen = true;
								}
							}
						}

						if (!hasSeen)
						{
							report.AddFailure("Mismatch between History and RulingHouseList in " + this + ": house contains open period that is not found in list");
						}
					}
				}

				for (int i = 0; i < _RulingHouseWhereHeirList.Count; i++)
				{
					if (!_RulingHouseWhereHeirList[i].IsEnabled)
					{
						report.AddFailure(Character.ToString() + " is tracking themselves as the heir of a disabled house");
					}
					else if (_RulingHouseWhereHeirList[i].Get<RulingHouseInheritance>().Heir != Character)
					{
						report.AddFailure(Character.ToString() + " is tracking themselves as the heir of " + _RulingHouseWhereHeirList[i] + " but the house is tracking "
							+ _RulingHouseWhereHeirList[i].Get<RulingHouseInheritance>().Heir + " as the heir");
					}
				}
			}
		}

		IEnumerable<DebugGetData> IDebugGetDataFactory.GetDebugGetDatas()
		{
			yield return new DebugGetData("Inheritance: Show heirship history", DebugVisibility.Public, () => LazyText.Get(DumpHeirshipHistory()));
		}

		#endregion

		/// <summary>
		/// The call does nothing if the house is already listed, which lets RefreshCache call it
		/// for every member of a line. It publishes no event.
		/// </summary>
		public void AddHouse(House house)
		{
			if (!_RulingHouseList.Contains(house))
			{
				_RulingHouseList.Add(house);

				if (Log.IsDebugEnabled)
				{
					Log.Debug(Character.ToString() + " is in the line of succession of " + house);
				}
			}
		}

		/// <summary>
		/// The highest ranking house is recomputed before the event is published, so subscribers
		/// read the updated HighestRankingRulingHouseWhereHeir.
		/// </summary>
		public void AddHouseWhereHeir(House house)
		{
			if (!_RulingHouseWhereHeirList.Contains(house))
			{
				_RulingHouseWhereHeirList.Add(house);
				UpdateHighestRankingRulingHouse();

				if (Log.IsDebugEnabled)
				{
					Log.Debug(Character.ToString() + " is now the heir of " + house);
				}

				// A new period is opened only if none is already open for this house. This keeps
				// one open period per house.
				if (History.FirstOrDefault(h => h.House == house && h.ToTime == null) == null)
				{
					History.Add(new HeirPeriod(house, Game.Galaxy.CurrentTime));
				}

				var args = new CharacterHouseInheritanceChangedEventArgs(Character);
				Publish(args);
				InheritanceDom.CharacterHouseInheritanceChangedEvent.Publish(args);
			}
		}

		public void RemoveHouse(House house)
		{
			if (_RulingHouseList.Remove(house))
			{
				if (Log.IsDebugEnabled)
				{
					Log.Debug(Character.ToString() + " is no longer in the line of succession of " + house);
				}
			}
		}

		public void RemoveHouseWhereHeir(House house)
		{
			if (_RulingHouseWhereHeirList.Remove(house))
			{
				UpdateHighestRankingRulingHouse();

				if (Log.IsDebugEnabled)
				{
					Log.Debug(Character.ToString() + " is no longer the heir of " + house);
				}

				var args = new CharacterHouseInheritanceChangedEventArgs(Character);
				Publish(args);
				InheritanceDom.CharacterHouseInheritanceChangedEvent.Publish(args);

				// The open period is closed at the current time only after the event has been
				// published. Subscribers therefore still see the period as open.
				var st = History.FirstOrDefault(h => h.House == house && h.ToTime == null);
				if (st != null)
				{
					st.ToTime = Game.Galaxy.CurrentTime;
				}
			}
		}

		/// <summary>
		/// Both ends of a period are inclusive. For example, a period from T1 to T2 matches at T1
		/// and at T2, and an open period matches any time at or after its FromTime. A house with
		/// several matching periods is yielded once for each.
		/// </summary>
		public IEnumerable<House> GetInheritingRulingHousesWhereHeirAtTime(WorldTime atTime)
		{
			foreach (var h in History)
			{
				if (atTime.IsLaterThanOrTheSame(h.FromTime)
					&& (h.ToTime == null || h.ToTime.IsLaterThanOrTheSame(atTime)))
				{
					yield return h.House;
				}
			}

			yield break;
		}

		/// <summary>
		/// At the current time the cached value is returned, which uses the Noble floor and the
		/// system-count tie-break. At other times the result comes from history alone, ranked only
		/// by house type.
		/// </summary>
		public House GetHighestRankingRulingHouseWhereHeirAtTime(WorldTime atTime)
		{
			if (atTime.IsTheSameAs(Game.Galaxy.CurrentTime))
			{
				return this.HighestRankingRulingHouseWhereHeir;
			}
			else
			{
				return GetInheritingRulingHousesWhereHeirAtTime(atTime).MaxObject(h => (int)h.GetHouseType());
			}
		}

		/// <summary>
		/// The result is -1, with house left null, when the character is in no line. Otherwise it
		/// is the lowest index found across the lines, and a tie goes to the higher house type. For
		/// example, index 2 in a Noble house and index 2 in a higher-typed house returns 2 with the
		/// higher-typed house.
		/// </summary>
		public int GetBestSuccessionPosition(out House house)
		{
			house = null;
			if (_RulingHouseList.Count == 0)
			{
				return -1;
			}

			int bestSuccessionPosition = int.MaxValue;
			for (int i = 0; i < _RulingHouseList.Count; i++)
			{
				var naturalLineOfSuccessionIndex = _RulingHouseList[i].Get<RulingHouseInheritance>().NaturalLineOfSuccession.IndexOf(Character);
				if (naturalLineOfSuccessionIndex < bestSuccessionPosition
					|| (naturalLineOfSuccessionIndex == bestSuccessionPosition
						&& (house == null || house.GetHouseType() < _RulingHouseList[i].GetHouseType())))
				{
					house = _RulingHouseList[i];
					bestSuccessionPosition = naturalLineOfSuccessionIndex;
				}
			}

			return bestSuccessionPosition;
		}

		private string DumpHeirshipHistory()
		{
			StringBuilder sb = new StringBuilder();
			sb.AppendLine(Character.ToString());
			sb.AppendLine();

			for (int i = 0; i < History.Count; i++)
			{
				sb.AppendLine(History[i].ToString());
			}

			return sb.ToString();
		}

		/// <summary>
		/// A tie between houses of the same type goes to the house whose domain has more systems.
		/// If the counts are equal, the house met first is kept. If every heir house is below
		/// Noble, the result is null.
		/// </summary>
		private void UpdateHighestRankingRulingHouse()
		{
			House highestRankingRulingHouse = null;
			// Starting at Noble means only Noble-or-higher houses can be chosen; the first such
			// house is taken directly, and later equal-typed ones go through the equal-type branch.
			HouseType dershipHouseType = HouseType.Noble;

			for (int i = 0; i < _RulingHouseWhereHeirList.Count; i++)
			{
				HouseType ht = _RulingHouseWhereHeirList[i].GetHouseType();

				if (ht > dershipHouseType || (ht == dershipHouseType && highestRankingRulingHouse == null))
				{
					dershipHouseType = ht;
					highestRankingRulingHouse = _RulingHouseWhereHeirList[i];
				}
				else if (ht == dershipHouseType)
				{
					using (var candidateSystems = CoreDom.Traversal.GetSystems(_RulingHouseWhereHeirList[i].GetDomain()))
					using (var highestSystems = CoreDom.Traversal.GetSystems(highestRankingRulingHouse.GetDomain()))
					{
						if (candidateSystems.Count > highestSystems.Count)
						{
							dershipHouseType = ht;
							highestRankingRulingHouse = _RulingHouseWhereHeirList[i];
						}
					}
				}
			}

			HighestRankingRulingHouseWhereHeir = highestRankingRulingHouse;
		}

		
	}

	internal class CharacterHouseInheritanceChangedEventArgs
	{
		public readonly Character Character;

		public CharacterHouseInheritanceChangedEventArgs(Character character)
		{
			Character = character;
		}
	}
}
