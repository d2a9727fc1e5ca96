/*
 * Keeps a star system's installations in a persisted list, a read-only view of that list, and a
 * map from blueprint ID to installation; OnAttach rebuilds the map from the list, and adding and
 * removing keep it in step. New systems are filled by GenerateInitialInstallations, and the
 * player's home system can then be trimmed or topped up to fixed counts. States change through
 * random picks that favour the cheapest repairs and the least essential abandons. Before each
 * turn, a populated system with no functional installation is collapsed through the economy
 * domain.
 */
using System;
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Diagnostics;
using Telmetra.StarDynasties.Engine.Utility;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using log4net;
using Telmetra.StarDynasties.Engine.Simulation.Installations.Creator;
using Telmetra.StarDynasties.Engine.Memory;

namespace Telmetra.StarDynasties.Engine.Simulation.Installations
{
	[AttachOnCreate(typeof(StarSystem), true)]
	internal class StarInstallations : StarSystemComponent, IPersistable, IPreTurnEventHandler, ISimulationTriggerHandler, IIdentifiesIfEnabled, IDebugActionFactory
	{
		/// <summary>
		/// Orders by state, then non-ranged before ranged, then ascending cost, then rarity, and
		/// last by name with string.Compare. The enum comparisons use the enums' numeric order.
		/// </summary>
		private class InstallationListOrder : Comparer<Installation>
		{
			public override int Compare(Installation x, Installation y)
			{
				if (x.State < y.State)
				{
					return -1;
				}
				if (x.State > y.State)
				{
					return 1;
				}
				if (!x.IsRanged && y.IsRanged)
				{
					return -1;
				}
				if (x.IsRanged && !y.IsRanged)
				{
					return 1;
				}
				if (x.Cost < y.Cost)
				{
					return -1;
				}
				if (x.Cost > y.Cost)
				{
					return 1;
				}
				if (x.Rarity < y.Rarity)
				{
					return -1;
				}
				if (x.Rarity > y.Rarity)
				{
					return 1;
				}
				return string.Compare(x.NameAsString, y.NameAsString);
			}
		}

		/// <summary>
		/// The Min/Max pairs are the bounds passed to Game.Random.Next for the initial counts. The
		/// Default constants are the targets NewGameResetForPlayer trims or tops up to, counting
		/// only non-Always installations.
		/// </summary>
		private const int MinNonRanged = 3;

		private const int MaxNonRanged = 7;

		private const int DefaultPlayerNonRanged = 5;

		private const int MinRanged = 3;

		private const int MaxRanged = 5;

		private const int DefaultPlayerRanged = 4;

		private static readonly ILog Log = LogManager.GetLogger(typeof(StarInstallations));

		private InstallationsDom InstallationsDom;

		private List<Installation> _InstallationList;

		/// <summary>
		/// Holds one entry per blueprint ID. A second installation with the same ID overwrites the
		/// entry, which is why RemoveInstallation checks identity before removing.
		/// </summary>
		private Dictionary<string, Installation> InstallationByBlueprintIDMap = new Dictionary<string, Installation>();

		private InstallationListOrder InstallationOrdering = new InstallationListOrder();

		/// <summary>
		/// A read-only wrapper over _InstallationList, set in OnAttach, so it shows later additions
		/// and removals without being reassigned.
		/// </summary>
		public IList<Installation> InstallationList { get; private set; }

		public int NumInstallations => _InstallationList.Count;

		public int NumFunctionalInstallations => GetNumInstallations(InstallationState.Functional);

		public int NumFunctionalOrUnderRepairInstallations => GetNumInstallations(InstallationState.Functional) + GetNumInstallations(InstallationState.UnderRepair);

		/// <summary>
		/// Loading copies the stored sequence into a new list; the ID map and the read-only view
		/// are built afterwards in OnAttach.
		/// </summary>
		[PersistableProperty]
		private IEnumerable<Installation> InstallationList_PersistenceWrapper
		{
			get
			{
				return this._InstallationList;
			}
			set
			{
				this._InstallationList = new List<Installation>(value);
			}
		}

		public override void OnAttach()
		{
			base.OnAttach();
			this.InstallationsDom = base.Game.Domains.Get<InstallationsDom>();
			// A freshly created system has no loaded list, so an empty one is made before the view
			// and the map are built.
			if (_InstallationList == null)
			{
				_InstallationList = new List<Installation>();
			}
			InstallationList = _InstallationList.AsReadOnly();
			for (int i = 0; i < _InstallationList.Count; i++)
			{
				AddToBlueprintIDMap(_InstallationList[i]);
			}
		}

		void IPreTurnEventHandler.PreTurnEvent()
		{
			// Only Functional installations count here; a populated system whose installations are
			// all under repair or in disrepair still collapses.
			if (base.StarSystem.IsPopulated() && NumFunctionalInstallations == 0)
			{
				base.Game.Domains.Get<Telmetra.StarDynasties.Engine.EconomySys.EconomyDom>().CollapseEventLogic.Collapse(base.StarSystem);
			}
		}

		IEnumerable<DebugAction> IDebugActionFactory.GetDebugActions()
		{
			for (int i = 0; i < _InstallationList.Count; i++)
			{
				Installation inst = _InstallationList[i];
				// The label is fixed when the action is created, but the delegate rechecks the
				// state when it runs, so a stale label still toggles correctly. inst is declared
				// inside the loop, so each delegate keeps its own installation.
				DebugAction action = new DebugAction(((inst.State == InstallationState.Functional) ? "Abandon " : "Repair ") + inst.NameAsString, delegate
				{
					if (inst.State == InstallationState.Functional)
					{
						inst.SetStateInDisrepair(true);
					}
					else
					{
						inst.SetStateFunctional(true, true);
					}
				});
				yield return action;
			}
		}

		/// <summary>
		/// Ranged installations are added only after the random repair, so that repair chooses
		/// among the Always and non-ranged installations already present and never a ranged one.
		/// </summary>
		public void GenerateInitialInstallations(int numNonAlwaysNonRangedToRepair)
		{
			AddAlwaysInStateFunctional();
			AddNonRanged();
			SetStateFunctionalAtRandom(numNonAlwaysNonRangedToRepair);
			AddRanged();
		}

		public void RelinkInstallationsAndRemoveUnlinked()
		{
			// Installations whose blueprint no longer links are dropped. The index steps back
			// after each removal so the next element is not skipped.
			for (int i = 0; i < _InstallationList.Count; i++)
			{
				if (!_InstallationList[i].RelinkAfterLoad(InstallationsDom.Blueprints))
				{
					_InstallationList.RemoveAt(i);
					i--;
				}
			}
		}

		public void NewGameResetForPlayer()
		{
			// Counts only non-Always installations, split by ranged. Example: with 7 non-ranged
			// and 3 of them in disrepair, it removes the first 2 of those in list order and stops
			// at 5. With only 1 in disrepair, it removes that one and leaves 6. With 3 non-ranged,
			// it adds 2.
			int nonRangedCount = 0;
			int rangedCount = 0;
			for (int i = 0; i < _InstallationList.Count; i++)
			{
				if (_InstallationList[i].Rarity != InstallationRarity.Always)
				{
					if (_InstallationList[i].IsRanged)
					{
						rangedCount++;
					}
					else
					{
						nonRangedCount++;
					}
				}
			}
			if (nonRangedCount > DefaultPlayerNonRanged)
			{
				for (int j = 0; j < _InstallationList.Count; j++)
				{
					if (_InstallationList[j].Rarity != InstallationRarity.Always && !_InstallationList[j].IsRanged && _InstallationList[j].State == InstallationState.InDisrepair)
					{
						RemoveInstallation(_InstallationList[j]);
						// RemoveInstallation shifts later items down, so the index steps back to
						// revisit this slot.
						j--;
						nonRangedCount--;
						if (nonRangedCount == DefaultPlayerNonRanged)
						{
							break;
						}
					}
				}
			}
			else if (nonRangedCount < DefaultPlayerNonRanged)
			{
				AddNonRanged(DefaultPlayerNonRanged - nonRangedCount);
			}
			if (rangedCount > DefaultPlayerRanged)
			{
				for (int k = 0; k < _InstallationList.Count; k++)
				{
					if (_InstallationList[k].Rarity != InstallationRarity.Always && _InstallationList[k].IsRanged && _InstallationList[k].State == InstallationState.InDisrepair)
					{
						RemoveInstallation(_InstallationList[k]);
						k--;
						rangedCount--;
						if (rangedCount == DefaultPlayerRanged)
						{
							break;
						}
					}
				}
			}
			else if (rangedCount < DefaultPlayerRanged)
			{
				AddRanged(DefaultPlayerRanged - rangedCount);
			}
		}

		/// <summary>
		/// Returns null when no installation has the ID; a null ID makes Dictionary.TryGetValue
		/// throw.
		/// </summary>
		public Installation GetInstallation(string blueprintID)
		{
			InstallationByBlueprintIDMap.TryGetValue(blueprintID, out var value);
			return value;
		}

		public List<Installation> GetOrderedInstallations()
		{
			// Sorts a copy, so the stored order that random picks and debug actions walk through
			// stays unchanged.
			List<Installation> list = new List<Installation>();
			MemoryHelper.AddFromList(list, _InstallationList);
			Sorting.QuickSort(list, InstallationOrdering);
			return list;
		}

		public int GetNumInstallations(InstallationState state)
		{
			int count = 0;
			for (int i = 0; i < _InstallationList.Count; i++)
			{
				if (_InstallationList[i].State == state)
				{
					count++;
				}
			}
			return count;
		}

		public bool CanAddInstallation(string blueprintID)
		{
			if (CanAddInstallation(blueprintID, out var _))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Does nothing when the blueprint is unknown or already installed in this system.
		/// </summary>
		public void AddInstallation(string blueprintID, bool isFunctional)
		{
			if (CanAddInstallation(blueprintID, out var blueprint))
			{
				Installation installation = AddInstallation(blueprint);
				if (isFunctional)
				{
					installation.SetStateFunctional(true, true);
				}
			}
		}

		public bool CanRemoveInstallation(Installation installation)
		{
			return installation != null && _InstallationList.Contains(installation);
		}

		public void RemoveInstallation(Installation installation)
		{
			// The installation is put into disrepair before it leaves the list. The map entry is
			// removed only if it still points at this instance, since a later installation with
			// the same ID may have replaced it.
			installation.SetStateInDisrepair(true);
			_InstallationList.Remove(installation);
			if (GetInstallation(installation.BlueprintID) == installation)
			{
				InstallationByBlueprintIDMap.Remove(installation.BlueprintID);
			}
		}

		/// <summary>
		/// Stops early once no candidate is left, so fewer than count may be repaired.
		/// </summary>
		public void SetStateFunctionalAtRandom(int count, bool preferWealthGenerating = false)
		{
			for (int i = 0; i < count; i++)
			{
				Installation nextRandomRepairCandidate = GetNextRandomRepairCandidate(preferWealthGenerating);
				if (nextRandomRepairCandidate == null)
				{
					break;
				}
				nextRandomRepairCandidate.SetStateFunctional(true, true);
			}
		}

		public void SetStateInDisrepairAtRandom(int count)
		{
			for (int i = 0; i < count; i++)
			{
				Installation nextRandomAbandonCandidate = GetNextRandomAbandonCandidate();
				if (nextRandomAbandonCandidate == null)
				{
					break;
				}
				nextRandomAbandonCandidate.SetStateInDisrepair(true);
			}
		}

		public void SetAllAlwaysToStateFunctional()
		{
			for (int i = 0; i < _InstallationList.Count; i++)
			{
				if (_InstallationList[i].Rarity == InstallationRarity.Always)
				{
					_InstallationList[i].SetStateFunctional(true, true);
				}
			}
		}

		public void SetStateInDisrepairAll()
		{
			for (int i = 0; i < _InstallationList.Count; i++)
			{
				_InstallationList[i].SetStateInDisrepair(true);
			}
		}

		public Installation GetNextRandomRepairCandidate(bool preferWealthGenerating = false)
		{
			using (PooledList<Installation> pooledList = PooledList<Installation>.Get(_InstallationList.Count))
			{
				// Tracks the cheapest cost tier among installations in disrepair: a cheaper cost
				// clears the list and restarts it, and an equal cost joins it, so items costing
				// Exorbitant are kept too. Example: two in disrepair at the cheapest cost, one of
				// them wealth-generating, plus a dearer one. With preferWealthGenerating, the
				// wealth-generating one is chosen; otherwise either of the two is picked at
				// random.
				bool tierHasWealthGenerating = false;
				InstallationCost installationCost = InstallationCost.Exorbitant;
				for (int i = 0; i < _InstallationList.Count; i++)
				{
					if (_InstallationList[i].State == InstallationState.InDisrepair)
					{
						if (_InstallationList[i].Cost < installationCost)
						{
							installationCost = _InstallationList[i].Cost;
							pooledList.Clear();
							tierHasWealthGenerating = false;
						}
						if (_InstallationList[i].Cost == installationCost)
						{
							pooledList.Add(_InstallationList[i]);
							if (preferWealthGenerating && _InstallationList[i].IsBaseWealthGenerating)
							{
								tierHasWealthGenerating = true;
							}
						}
					}
				}
				if (pooledList.Count > 0)
				{
					if (tierHasWealthGenerating)
					{
						// Walks backwards so RemoveAt does not shift items not yet visited.
						for (int i = pooledList.Count - 1; i >= 0; i--)
						{
							if (!pooledList[i].IsBaseWealthGenerating)
							{
								pooledList.RemoveAt(i);
							}
						}
					}
					return pooledList[base.Game.Random.Next(pooledList.Count)];
				}
			}
			return null;
		}

		public Installation GetNextRandomAbandonCandidate()
		{
			using (PooledList<Installation> pooledList = PooledList<Installation>.Get(_InstallationList.Count))
			{
				// Falls back through three pools, each requiring RepairAbandon.CanAbandon:
				// functional non-Always installations, then under-repair non-Always ones, and only
				// then any installation not in disrepair, Always ones included.
				for (int i = 0; i < _InstallationList.Count; i++)
				{
					if (_InstallationList[i].State == InstallationState.Functional && _InstallationList[i].Rarity != InstallationRarity.Always && InstallationsDom.RepairAbandon.CanAbandon(_InstallationList[i]))
					{
						pooledList.Add(_InstallationList[i]);
					}
				}
				if (pooledList.Count == 0)
				{
					for (int j = 0; j < _InstallationList.Count; j++)
					{
						if (_InstallationList[j].State == InstallationState.UnderRepair && _InstallationList[j].Rarity != InstallationRarity.Always && InstallationsDom.RepairAbandon.CanAbandon(_InstallationList[j]))
						{
							pooledList.Add(_InstallationList[j]);
						}
					}
				}
				if (pooledList.Count == 0)
				{
					for (int k = 0; k < _InstallationList.Count; k++)
					{
						if (_InstallationList[k].State != InstallationState.InDisrepair && InstallationsDom.RepairAbandon.CanAbandon(_InstallationList[k]))
						{
							pooledList.Add(_InstallationList[k]);
						}
					}
				}
				if (pooledList.Count > 0)
				{
					return pooledList[base.Game.Random.Next(pooledList.Count)];
				}
			}
			return null;
		}

		public void AddRanged(int count)
		{
			List<InstallationBlueprintElement> list = new List<InstallationBlueprintElement>();
			// The blueprint domain appends its weighted random picks and is handed the current
			// installations; each pick then goes into both the list and the map.
			InstallationsDom.Blueprints.AppendWeightedRandomRanged(count, list, _InstallationList);
			for (int i = 0; i < list.Count; i++)
			{
				AddInstallation(list[i]);
			}
		}

		public void AddNonRanged(int count)
		{
			List<InstallationBlueprintElement> list = new List<InstallationBlueprintElement>();
			InstallationsDom.Blueprints.AppendWeightedRandomNonRanged(count, list, _InstallationList);
			for (int i = 0; i < list.Count; i++)
			{
				AddInstallation(list[i]);
			}
		}

		public void RemoveNonRangedInDisrepairAtRandom()
		{
			using (PooledList<Installation> pooledList = PooledList<Installation>.Get(_InstallationList.Count))
			{
				for (int i = 0; i < _InstallationList.Count; i++)
				{
					// Always and Special rarities are never picked here. At most one installation
					// is removed per call, and none if nothing qualifies.
					if (_InstallationList[i].Rarity != InstallationRarity.Always && _InstallationList[i].Rarity != InstallationRarity.Special && !_InstallationList[i].IsRanged && _InstallationList[i].State == InstallationState.InDisrepair)
					{
						pooledList.Add(_InstallationList[i]);
					}
				}
				if (pooledList.Count > 0)
				{
					RemoveInstallation(pooledList[base.Game.Random.Next(pooledList.Count)]);
				}
			}
		}

		public void RemoveRangedInDisrepairAtRandom()
		{
			using (PooledList<Installation> pooledList = PooledList<Installation>.Get(_InstallationList.Count))
			{
				for (int i = 0; i < _InstallationList.Count; i++)
				{
					if (_InstallationList[i].Rarity != InstallationRarity.Always && _InstallationList[i].Rarity != InstallationRarity.Special && _InstallationList[i].IsRanged && _InstallationList[i].State == InstallationState.InDisrepair)
					{
						pooledList.Add(_InstallationList[i]);
					}
				}
				if (pooledList.Count > 0)
				{
					RemoveInstallation(pooledList[base.Game.Random.Next(pooledList.Count)]);
				}
			}
		}

		private void AddAlwaysInStateFunctional()
		{
			for (int i = 0; i < InstallationsDom.Blueprints.AlwaysList.Count; i++)
			{
				Installation installation = AddInstallation(InstallationsDom.Blueprints.AlwaysList[i]);
				// Every blueprint in the Always list is added to each system and set functional at
				// once.
				installation.SetStateFunctional(false, true);
			}
		}

		private void AddNonRanged()
		{
			int count = base.Game.Random.Next(MinNonRanged, MaxNonRanged);
			AddNonRanged(count);
		}

		private void AddRanged()
		{
			int count = base.Game.Random.Next(MinRanged, MaxRanged);
			AddRanged(count);
		}

		/// <summary>
		/// Performs no duplicate check. The public path checks through CanAddInstallation, while
		/// the random adders rely on the picks the blueprint domain returns.
		/// </summary>
		private Installation AddInstallation(InstallationBlueprintElement blueprint)
		{
			Installation installation = new Installation(base.Game, blueprint, base.StarSystem);
			_InstallationList.Add(installation);
			AddToBlueprintIDMap(installation);
			return installation;
		}

		private void AddToBlueprintIDMap(Installation installation)
		{
			InstallationByBlueprintIDMap[installation.BlueprintID] = installation;
		}

		private bool CanAddInstallation(string blueprintID, out InstallationBlueprintElement blueprint)
		{
			// Succeeds only for an ID the blueprint domain knows and that this system does not
			// hold yet. The out blueprint is set either way, so it can be non-null even when the
			// result is false.
			blueprint = InstallationsDom.Blueprints.GetBlueprint(blueprintID);
			if (blueprint != null && GetInstallation(blueprintID) == null)
			{
				return true;
			}
			return false;
		}
	}
}
