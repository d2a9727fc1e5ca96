/*
 * Keeps a time-ordered history of snapshots, each paired with the world time it was recorded, and
 * answers questions about that history. AddAtTime only accepts times at or after the newest
 * record, so every query can treat the list as sorted oldest to newest and scan it by index. A
 * snapshot holds from its timestamp until the next record's timestamp, and the newest one holds
 * from then on. Queries and AddAtTime run under a lock on the list.
 */
using System;
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine
{
	internal class SnapshotCollection<T> : IPersistable where T : class, IPersistable
	{
		internal class SnapshotRecord<U> : IPersistable where U : class, IPersistable
		{
			[PersistableProperty]
			public U Snapshot { get; private set; }
			[PersistableProperty]
			public WorldTime Timestamp { get; private set; }
			public SnapshotRecord(U snapshot, WorldTime timestamp)
			{
				this.Snapshot = snapshot;
				this.Timestamp = timestamp;
			}
			public override string ToString() { return "{" + Timestamp + "},{" + Snapshot + "}"; }
		}

		private XList<SnapshotCollection<T>.SnapshotRecord<T>> SnapshotList;

		/// <summary>
		/// Persistence reads the live list through this property and, on load, rebuilds the list
		/// from the stored sequence.
		/// </summary>
		[PersistableProperty]
		private IEnumerable<SnapshotCollection<T>.SnapshotRecord<T>> SnapshotPersistence { get { return SnapshotList; } set { SnapshotList = new XList<SnapshotCollection<T>.SnapshotRecord<T>>(value); } }


		public SnapshotCollection(bool nonDefaultConstructer = true) { SnapshotList = new XList<SnapshotCollection<T>.SnapshotRecord<T>>(); }

		public void Clear() { SnapshotList.Clear(); }
		public IList<SnapshotCollection<T>.SnapshotRecord<T>> GetSnapshotRecordList() { return SnapshotList.AsReadOnlyReuse(); }
		/// <summary>
		/// Keeps timestamps non-decreasing: an earlier time throws, an equal time overwrites the
		/// last record so only the final state for that moment survives, and a later time appends.
		/// </summary>
		public void AddAtTime(WorldTime time, T snapshot)
		{
			lock (SnapshotList)
			{
				if (SnapshotList.Count == 0) SnapshotList.Add(new SnapshotRecord<T>(snapshot, time));
				else
				{
					SnapshotRecord<T> lastSnapshotRecord = SnapshotList[SnapshotList.Count - 1];
					if (lastSnapshotRecord.Timestamp.IsLaterThan(time)) throw new Exception("You cannot add a snapshot that is earlier in time than the previous snapshot");
					else if (lastSnapshotRecord.Timestamp.IsTheSameAs(time)) SnapshotList[SnapshotList.Count - 1] = new SnapshotRecord<T>(snapshot, time);
					else SnapshotList.Add(new SnapshotRecord<T>(snapshot, time));
				}
			}
		}
		/// <summary>
		/// Returns the record before the first record later than the given time. With records at
		/// 0:0, 5:0 and 9:0, time 6:0 yields the 5:0 snapshot. A time before the first record still
		/// yields the first snapshot, because index 0 is never tested.
		/// </summary>
		public T GetAtTime(WorldTime time)
		{
			lock (SnapshotList)
			{
				if (SnapshotList.Count == 0) return default(T);

				for (int i = 1; i < SnapshotList.Count; i++)
					if (SnapshotList[i].Timestamp.IsLaterThan(time)) return SnapshotList[i - 1].Snapshot;

				return SnapshotList[SnapshotList.Count - 1].Snapshot;
			}
		}
		/// <summary>
		/// Returns null when the newest snapshot already matches or none matches. Otherwise it
		/// returns the instant just before the record after the latest match took over: 7:3 gives
		/// 7:2, and 7:0 gives 6:int.MaxValue.
		/// </summary>
		public WorldTime GetLastTimeWhen(Func<T, bool> predicate)
		{
			lock (SnapshotList)
			{
				if (SnapshotList.Count == 0 || predicate(SnapshotList[SnapshotList.Count - 1].Snapshot)) return null;

				for (int i = SnapshotList.Count - 2; i >= 0; i--)
					if (predicate(SnapshotList[i].Snapshot))
					{
						if (SnapshotList[i + 1].Timestamp.SubTick > 0) return new WorldTime(SnapshotList[i + 1].Timestamp.Tick, SnapshotList[i + 1].Timestamp.SubTick - 1);
						else return new WorldTime(SnapshotList[i + 1].Timestamp.Tick - 1, int.MaxValue);
					}

				return null;
			}
		}
		/// <summary>
		/// Unlike the one-argument overload, this returns the time the matching record began. The
		/// scan starts at the newest record not later than searchBackwardsFrom; if every record is
		/// later, null comes back.
		/// </summary>
		public WorldTime GetLastTimeWhen(Func<T, bool> predicate, WorldTime searchBackwardsFrom)
		{
			lock (SnapshotList)
			{
				if (SnapshotList.Count == 0) return null;
				
				int startIndex;
				if (searchBackwardsFrom == null) startIndex = SnapshotList.Count - 1;
				else
				{
					startIndex = -1;
					for (int i = SnapshotList.Count - 1; i >= 0; i--)
						if (!SnapshotList[i].Timestamp.IsLaterThan(searchBackwardsFrom))
						{
							startIndex = i;
							break;
						}
				}

				for (int i = startIndex; i >= 0; i--)
					if (predicate(SnapshotList[i].Snapshot)) return SnapshotList[i].Timestamp;

				return null;
			}
		}
		public T GetLastSnapshotWhere(Func<T, bool> predicate, WorldTime searchBackwardsFrom = null)
		{
			lock (SnapshotList)
			{
				if (SnapshotList.Count == 0) return default(T);

				int startIndex;
				if (searchBackwardsFrom == null) startIndex = SnapshotList.Count - 1;
				else
				{
					startIndex = -1;
					for (int i = SnapshotList.Count - 1; i >= 0; i--)
						if (!SnapshotList[i].Timestamp.IsLaterThan(searchBackwardsFrom))
						{
							startIndex = i;
							break;
						}
				}

				for (int i = startIndex; i >= 0; i--)
					if (predicate(SnapshotList[i].Snapshot)) return SnapshotList[i].Snapshot;

				return default(T);
			}
		}
		/// <summary>
		/// Compares whole ticks only, with both bounds inclusive. A record before startTick is
		/// tested only if the next record reaches the window, or if it is the last record and so
		/// still holds. The first record past endTick ends the search with false. With records at
		/// ticks 2, 6 and 12 and window 5..10, the records at 2 and 6 are tested.
		/// </summary>
		public bool WasBetween(Func<T, bool> predicate, int startTick, int endTick)
		{
			lock (SnapshotList)
			{
				for (int i = 0; i < SnapshotList.Count; i++)
				{
					SnapshotRecord<T> snapshot = SnapshotList[i];
					if (snapshot.Timestamp.Tick < startTick)
					{
						if (i < SnapshotList.Count - 1)
						{
							if (SnapshotList[i + 1].Timestamp.Tick >= startTick && predicate(snapshot.Snapshot)) return true;
						}
						else return predicate(snapshot.Snapshot);
					}
					else if (snapshot.Timestamp.Tick <= endTick)
					{
						if (predicate(snapshot.Snapshot)) return true;
					}
					else return false;
				}

				return false;
			}
		}
		/// <summary>
		/// Returns the start of the current unbroken run of matches: the record after the newest
		/// non-match. MaxValue means the list is empty or the newest snapshot fails; MinValue means
		/// every record matches.
		/// </summary>
		public WorldTime GetTimeWhenBecame(Func<T, bool> predicate)
		{
			lock (SnapshotList)
			{
				if (SnapshotList.Count == 0 || !predicate(SnapshotList[SnapshotList.Count - 1].Snapshot)) return WorldTime.MaxValue;

				for (int i = SnapshotList.Count - 2; i >= 0; i--)
					if (!predicate(SnapshotList[i].Snapshot)) return SnapshotList[i + 1].Timestamp;

				return WorldTime.MinValue;
			}
		}
		/// <summary>
		/// A call with one argument binds here rather than to the overload with an optional
		/// parameter; both give the same result.
		/// </summary>
		public T GetLastSnapshotWhere(Func<T, bool> predicate)
		{
			lock (SnapshotList)
			{
				if (SnapshotList.Count == 0) return default(T);

				for (int i = SnapshotList.Count - 1; i >= 0; i--)
					if (predicate(SnapshotList[i].Snapshot)) return SnapshotList[i].Snapshot;

				return default(T);
			}
		}
	}
}
