/*
 * Estimates the chance that an attacking fleet beats a defending one by reading a precomputed
 * six-dimensional table indexed by both sides' three strength components. PrepCache must run
 * before any estimate. It loads the table from cptable.dat, or rebuilds it when the file is
 * absent, not this type, or a different size. A rebuild runs 1000 simulated three-round fights per
 * grid point through a mock combat round, smooths the result and saves it. Estimates scale both
 * fleets by a shared divisor and round each component to one of seven grid steps, so results are
 * coarse.
 */
using log4net;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Simulation.Combat.CombatResolution.Round;
using Telmetra.StarDynasties.Engine.Simulation.Combat.CombatResolution.TacticEffects;
using Telmetra.StarDynasties.Engine.Simulation.Military;
using Telmetra.StarDynasties.Engine.Utility;
using System.Collections.Generic;
using System.IO;

namespace Telmetra.StarDynasties.Engine.Simulation.Combat.CombatResolution
{
	public static class CombatPrediction
	{
		static readonly ILog Log = LogManager.GetLogger(typeof(CombatPrediction));
		/// <summary>
		/// Grid steps per strength component; the table holds 7^6 = 117,649 entries, each built
		/// from NumTrials simulated fights.
		/// </summary>
		const int TableGranularity = 7;
		const int NumTrials = 1000;

		/// <summary>
		/// One shared mock round is reused for every trial, with its fleet strength fields
		/// overwritten at the start of each.
		/// </summary>
		static readonly MockCombat Mocker = new MockCombat();
		/// <summary>
		/// Assigned only in PrepCache; until then EstimateProbWinCombat has no table to read.
		/// </summary>
		static Persistable6Dim<float> LookupTable;

		public static float EstimateProbWinCombat(Military.FleetStrength attackerStrength, Military.FleetStrength defenderStrength)
		{
			// Two empty fleets return an even chance without touching the table, matching
			// CalcProbWinCombat.
			if (attackerStrength == FleetStrength.Zero && defenderStrength == FleetStrength.Zero)
				return 0.5f;

			// Both fleets are scaled by one common divisor so their relative sizes survive; the
			// grid stores ratios, not absolute strengths.
			var divisor = attackerStrength.B.LargerOf(attackerStrength.I).LargerOf(attackerStrength.F)
				.LargerOf(defenderStrength.B).LargerOf(defenderStrength.I).LargerOf(defenderStrength.F);

			// With a divisor of 12, an attacker B of 4 maps to 4/12·6 = 2 and a defender B of 8
			// maps to 4. Indices stay within 0 to 6 as long as no component exceeds the divisor.
			int attackerBI = (int)System.Math.Round(attackerStrength.B / divisor * (TableGranularity - 1.0f));
			int attackerII = (int)System.Math.Round(attackerStrength.I / divisor * (TableGranularity - 1.0f));
			int attackerFI = (int)System.Math.Round(attackerStrength.F / divisor * (TableGranularity - 1.0f));
			int defenderBI = (int)System.Math.Round(defenderStrength.B / divisor * (TableGranularity - 1.0f));
			int defenderII = (int)System.Math.Round(defenderStrength.I / divisor * (TableGranularity - 1.0f));
			int defenderFI = (int)System.Math.Round(defenderStrength.F / divisor * (TableGranularity - 1.0f));

			return LookupTable.Arr
				[attackerBI,
				attackerII,
				attackerFI,
				defenderBI,
				defenderII,
				defenderFI];
		}

		/// <summary>
		/// Change in estimated win chance when the attacker's strength is replaced by the modified
		/// one; positive when the change helps the attacker.
		/// </summary>
		public static float CalcPWCDelta(FleetStrength attackerStrength, FleetStrength modifiedAttackerStrength, FleetStrength defenderStrength)
		{
			return EstimateProbWinCombat(modifiedAttackerStrength, defenderStrength) - EstimateProbWinCombat(attackerStrength, defenderStrength);
		}

		public static void PrepCache()
		{
			if (LookupTable == null)
			{
				// The path is relative, so the file is read from and written to the process's
				// current directory.
				if (File.Exists("cptable.dat"))
				{
					Log.Debug("Loading combat prediction lookup table...");
					// A stored object of another type becomes null through the as cast, which
					// triggers regeneration below.
					LookupTable = Deserializer.Retrieve("cptable.dat", 1)[0] as Persistable6Dim<float>;
					LookupTable?.OnRetrieved();
					Log.Debug("Done.");
				}

				// A stored table of a different granularity would not match the index range used
				// here, so it is rebuilt.
				if (LookupTable == null || LookupTable.DimSize != TableGranularity)
				{
					LookupTable = new Persistable6Dim<float>(TableGranularity);

					Log.Debug("Generating combat prediction lookup table...");
					for (int bi = 0; bi < TableGranularity; bi++)
						for (int ii = 0; ii < TableGranularity; ii++)
							for (int fi = 0; fi < TableGranularity; fi++)
								for (int dbi = 0; dbi < TableGranularity; dbi++)
									for (int dii = 0; dii < TableGranularity; dii++)
										for (int dfi = 0; dfi < TableGranularity; dfi++)
										{
											// Grid index i becomes component value i/6, so each
											// component spans 0 to 1 in sixths, matching the
											// scaled values EstimateProbWinCombat looks up.
											var attackerStrength = new FleetStrength(bi / (TableGranularity - 1.0f), ii / (TableGranularity - 1.0f), fi / (TableGranularity - 1.0f));
											var defenderStrength = new FleetStrength(dbi / (TableGranularity - 1.0f), dii / (TableGranularity - 1.0f), dfi / (TableGranularity - 1.0f));
											LookupTable.Arr[bi, ii, fi, dbi, dii, dfi] = CalcProbWinCombat(attackerStrength, defenderStrength);
										}

					// This pass sets each entry, other than those where both sides are equal, to
					// the mean of itself and 1 minus its mirror with the sides swapped. It reads
					// from a copy taken before the pass, so rewritten entries do not feed later ones.
					var raw = (float[, , , , ,])LookupTable.Arr.Clone();
					for (int bi = 0; bi < TableGranularity; bi++)
						for (int ii = 0; ii < TableGranularity; ii++)
							for (int fi = 0; fi < TableGranularity; fi++)
								for (int dbi = 0; dbi < TableGranularity; dbi++)
									for (int dii = 0; dii < TableGranularity; dii++)
										for (int dfi = 0; dfi < TableGranularity; dfi++)
											if (bi != dbi || ii != dii || fi != dfi)
												LookupTable.Arr[bi, ii, fi, dbi, dii, dfi] =
													(raw[bi, ii, fi, dbi, dii, dfi] + 1 - raw[dbi, dii, dfi, bi, ii, fi]) / 2;

					Log.Debug("Done.");

					// The new table is written back so later runs can load it instead of repeating
					// the simulations.
					Serializer.Persist("cptable.dat", new Version(0, 0, 0, 0, ""), LookupTable);
				}
			}
		}

		/// <summary>
		/// Zero-strength sides are decided without simulation. Otherwise the result is the
		/// attacker's share of NumTrials mock fights, so 620 wins give 0.62.
		/// </summary>
		static float CalcProbWinCombat(FleetStrength attackerStrength, FleetStrength defenderStrength)
		{
			if (attackerStrength == FleetStrength.Zero)
			{
				if (defenderStrength == FleetStrength.Zero)
					return 0.5f;

				return 0;
			}

			if (defenderStrength == FleetStrength.Zero)
				return 1;

			int wins = 0;
			for (int i = 0; i < NumTrials; i++)
			{
				if (Mocker.Trial(attackerStrength, defenderStrength))
					wins++;
			}

			return wins / (float)NumTrials;
		}

		/// <summary>
		/// Minimal ICombatRound with no tactic effects and no-op damage hooks, so CalculateDamage
		/// works from base rolls alone; Trial applies the damage to the strength fields itself.
		/// </summary>
		class MockCombat : ICombatRound
		{
			FleetStrength _AttackerFleetStrength;
			FleetStrength _DefenderFleetStrength;

			FleetStrength ICombatRound.AttackerStartFleetStrength => _AttackerFleetStrength;
			FleetStrength ICombatRound.DefenderStartFleetStrength => _DefenderFleetStrength;
			IList<ITacticEffect> ICombatRound.AttackerEffectList => MemoryHelper.EmptyList<ITacticEffect>();
			IList<ITacticEffect> ICombatRound.DefenderEffectList => MemoryHelper.EmptyList<ITacticEffect>();

			System.Random Random = new System.Random();
			List<FleetStrength> BaseDamageList = new List<FleetStrength>();
			List<FleetStrength> DamageList = new List<FleetStrength>();

			public MockCombat()
			{
				// One scratch entry per vessel type in each list; both lists are passed to
				// CalculateDamage every round.
				for (int i = 0; i < MilitaryDom.NumVesselType; i++)
				{
					BaseDamageList.Add(FleetStrength.Zero);
					DamageList.Add(FleetStrength.Zero);
				}
			}

			void ICombatRound.RemoveEffect(bool isAttacker, int index) { }
			void ICombatRound.ApplyDamage(bool isAttacker, FleetStrength damageDealt) { }
			/// <summary>
			/// Next(51) returns 0 to 50 inclusive.
			/// </summary>
			int ICombatRound.GetBaseRoll(bool isAttacker) { return Random.Next(51); }
			void ICombatRound.Do(bool isAttacker, IPostDamageTacticEffect effect) { }

			/// <summary>
			/// Runs up to three rounds. Both sides' damage is computed from the same start-of-round
			/// strengths before either is subtracted, so hits land simultaneously. The fight ends
			/// early when a side reaches zero, and the attacker loses if both do. Otherwise the
			/// attacker wins only if its remaining strength is greater.
			/// </summary>
			public bool Trial(FleetStrength attackerStrength, FleetStrength defenderStrength)
			{
				_AttackerFleetStrength = attackerStrength;
				_DefenderFleetStrength = defenderStrength;

				float atkBonus = 0, defBonus = 0;

				for (int iRound = 0; iRound < 3; iRound++)
				{
					FleetStrength atkDamage = FleetStrength.Zero;
					CombatDamageStep.CalculateDamage(this, true, ref atkBonus, ref defBonus,
						null, BaseDamageList, DamageList, null, ref atkDamage);
					FleetStrength defDamage = FleetStrength.Zero;
					CombatDamageStep.CalculateDamage(this, false, ref atkBonus, ref defBonus,
						null, BaseDamageList, DamageList, null, ref defDamage);

					_AttackerFleetStrength = (_AttackerFleetStrength - defDamage).ToReal();
					_DefenderFleetStrength = (_DefenderFleetStrength - atkDamage).ToReal();

					if (_AttackerFleetStrength == FleetStrength.Zero)
						return false;
					if (_DefenderFleetStrength == FleetStrength.Zero)
						return true;
				}

				return _AttackerFleetStrength > _DefenderFleetStrength;
			}
		}

		/// <summary>
		/// Wraps a six-dimensional array so the persistence layer can store it as a flat sequence,
		/// with the last index varying fastest. Loading goes through LoadCache and OnRetrieved.
		/// </summary>
		class Persistable6Dim<T> : IPersistable, IRetrievedHandler
		{
			[PersistableProperty]
			public int DimSize { get; private set; }

			[PersistableProperty]
			IEnumerable<T> Arr_Persistence
			{
				get
				{
					for (int bi = 0; bi < DimSize; bi++)
						for (int ii = 0; ii < DimSize; ii++)
							for (int fi = 0; fi < DimSize; fi++)
								for (int dbi = 0; dbi < DimSize; dbi++)
									for (int dii = 0; dii < DimSize; dii++)
										for (int dfi = 0; dfi < DimSize; dfi++)
											yield return Arr[bi, ii, fi, dbi, dii, dfi];
				}
				// Loading only buffers the flat values; Arr is rebuilt in OnRetrieved once DimSize
				// is also restored.
				set
				{
					LoadCache = PooledListHelper.ToPooledList(value);
				}
			}

			public T[, , , , ,] Arr { get; private set; }

			PooledList<T> LoadCache;

			public Persistable6Dim(int dimSize)
			{
				DimSize = dimSize;
				Arr = new T[DimSize, DimSize, DimSize, DimSize, DimSize, DimSize];
			}

			/// <summary>
			/// Refills Arr in the same nested order Arr_Persistence writes, so each value returns
			/// to its original position; the buffer must hold DimSize^6 values. The pooled buffer
			/// is then released.
			/// </summary>
			public void OnRetrieved()
			{
				var index = 0;
				Arr = new T[DimSize, DimSize, DimSize, DimSize, DimSize, DimSize];
				for (int bi = 0; bi < DimSize; bi++)
					for (int ii = 0; ii < DimSize; ii++)
						for (int fi = 0; fi < DimSize; fi++)
							for (int dbi = 0; dbi < DimSize; dbi++)
								for (int dii = 0; dii < DimSize; dii++)
									for (int dfi = 0; dfi < DimSize; dfi++)
									{
										Arr[bi, ii, fi, dbi, dii, dfi] = LoadCache[index];
										index++;
									}
				LoadCache.Dispose();
				LoadCache = null;
			}
		}
	}
}
