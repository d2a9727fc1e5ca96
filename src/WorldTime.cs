/*
 * A point in simulation time made of a tick and a non-negative sub-tick, ordered by tick first and
 * sub-tick second. MinValue and MaxValue serve as sentinels at both ends of that order.
 */
using System;
using Telmetra.StarDynasties.Engine.Persistence;

namespace Telmetra.StarDynasties.Engine
{
	public class WorldTime : IComparable<WorldTime>, IPersistable
	{
		public static readonly WorldTime StartTime = new WorldTime(0, 0);
		public static readonly WorldTime MinValue = new WorldTime(int.MinValue, 0);
		public static readonly WorldTime MaxValue = new WorldTime(int.MaxValue, int.MaxValue);

		[PersistableProperty]
		public int Tick { get; private set; }
		[PersistableProperty]
		public int SubTick { get; private set; }

		public WorldTime(int tick, int subTick = 0)
		{
			if (subTick < 0) throw new ArgumentOutOfRangeException("subtick", "Cannot track a simulation time with a subtick value of less than zero");
			Tick = tick;
			SubTick = subTick;
		}
		public override string ToString() { return Tick.ToString() + ":" + SubTick.ToString(); }
		public override bool Equals(object obj) 
		{ 
			var other = obj as WorldTime;
			return other != null && other.Tick == Tick && other.SubTick == SubTick;
		}
		public override int GetHashCode() { return (unchecked(17 * 23) + Tick.GetHashCode()) * 23 + SubTick.GetHashCode(); }
		/// <summary>
		/// A null argument gives false. For example, 3:1 is later than 3:0, but 2:9 is not later
		/// than 3:0.
		/// </summary>
		public bool IsLaterThan(WorldTime otherTime)
		{
			if (otherTime != null)
			{
				if (Tick > otherTime.Tick) return true;
				else if (Tick == otherTime.Tick) return SubTick > otherTime.SubTick;
			}
			return false;
		}
		public bool IsLaterThanOrTheSame(WorldTime otherTime)
		{
			if (otherTime != null)
			{
				if (Tick > otherTime.Tick) return true;
				else if (Tick == otherTime.Tick) return SubTick >= otherTime.SubTick;
			}
			return false;
		}
		/// <summary>
		/// No == operator is declared, so the first test compares references; matching tick and
		/// sub-tick values then decide.
		/// </summary>
		public bool IsTheSameAs(WorldTime otherTime) { return this == otherTime || (otherTime != null && Tick == otherTime.Tick && SubTick == otherTime.SubTick); }
		/// <summary>
		/// Assumes a non-null argument, unlike the Is... methods, which return false for null.
		/// </summary>
		public int CompareTo(WorldTime otherTime)
		{
			if (Tick < otherTime.Tick) return -1;
			else if (Tick > otherTime.Tick) return 1;
			else
			{
				if (SubTick < otherTime.SubTick) return -1;
				else if (SubTick > otherTime.SubTick) return 1;
				else return 0;
			}
		}
	}
}
