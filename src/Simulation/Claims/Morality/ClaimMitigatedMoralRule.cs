/*
 * Builds a moral rule whose strength offsets a base moral strength according to how a contesting
 * claim compares with the defending claim over the same thing. The constructor turns the two claim
 * strengths into a delta, picks a rule name from it, and looks up the offset in a static table
 * indexed by the magnitude of the base strength and by the delta.
 */
using Telmetra.StarDynasties.Engine.Simulation.Morality;
using System;
using System.Runtime.CompilerServices;

namespace Telmetra.StarDynasties.Engine.Simulation.Claims.Morality
{
	internal class ClaimMitigatedMoralRule : MoralRule
	{
		/// <summary>
		/// Rows are the absolute base strength from 0 to 8, and columns are 2 minus the claim
		/// delta, so column 0 is a delta of 2 and column 4 a delta of -2. Each row starts at its
		/// own index and ends at 0. A much stronger contesting claim therefore offsets the full
		/// strength, and the opposite extreme offsets nothing.
		/// </summary>
		private static int[,] ReductionLookupTable;

		static ClaimMitigatedMoralRule()
		{
			ReductionLookupTable = new int[9, 5];
			ReductionLookupTable[0, 0] = 0;
			ReductionLookupTable[0, 1] = 0;
			ReductionLookupTable[0, 2] = 0;
			ReductionLookupTable[0, 3] = 0;
			ReductionLookupTable[0, 4] = 0;
			ReductionLookupTable[1, 0] = 1;
			ReductionLookupTable[1, 1] = 1;
			ReductionLookupTable[1, 2] = 1;
			ReductionLookupTable[1, 3] = 0;
			ReductionLookupTable[1, 4] = 0;
			ReductionLookupTable[2, 0] = 2;
			ReductionLookupTable[2, 1] = 2;
			ReductionLookupTable[2, 2] = 1;
			ReductionLookupTable[2, 3] = 1;
			ReductionLookupTable[2, 4] = 0;
			ReductionLookupTable[3, 0] = 3;
			ReductionLookupTable[3, 1] = 2;
			ReductionLookupTable[3, 2] = 2;
			ReductionLookupTable[3, 3] = 1;
			ReductionLookupTable[3, 4] = 0;
			ReductionLookupTable[4, 0] = 4;
			ReductionLookupTable[4, 1] = 3;
			ReductionLookupTable[4, 2] = 2;
			ReductionLookupTable[4, 3] = 1;
			ReductionLookupTable[4, 4] = 0;
			ReductionLookupTable[5, 0] = 5;
			ReductionLookupTable[5, 1] = 4;
			ReductionLookupTable[5, 2] = 3;
			ReductionLookupTable[5, 3] = 1;
			ReductionLookupTable[5, 4] = 0;
			ReductionLookupTable[6, 0] = 6;
			ReductionLookupTable[6, 1] = 4;
			ReductionLookupTable[6, 2] = 3;
			ReductionLookupTable[6, 3] = 2;
			ReductionLookupTable[6, 4] = 0;
			ReductionLookupTable[7, 0] = 7;
			ReductionLookupTable[7, 1] = 5;
			ReductionLookupTable[7, 2] = 3;
			ReductionLookupTable[7, 3] = 1;
			ReductionLookupTable[7, 4] = 0;
			ReductionLookupTable[8, 0] = 8;
			ReductionLookupTable[8, 1] = 6;
			ReductionLookupTable[8, 2] = 4;
			ReductionLookupTable[8, 3] = 2;
			ReductionLookupTable[8, 4] = 0;
		}

		public ClaimMitigatedMoralRule(Game game, int maxMitigatableStrength, Claim defendingClaim, Claim contestingClaim)
			: base(game, null, 0)
		{
			// The delta is contesting strength minus defending strength. A null claim contributes
			// nothing, so two null claims give 0 and the equal-claim name.
			int claimDelta = 0;
			if (defendingClaim != null)
			{
				claimDelta -= (int)defendingClaim.Strength;
			}
			if (contestingClaim != null)
			{
				claimDelta += (int)contestingClaim.Strength;
			}
			switch (claimDelta)
			{
			case -2:
				Name = "Claims.NoClaimMitigationRule";
				break;
			case -1:
				Name = "Claims.WeakerClaimMitigationRule";
				break;
			default:
				Name = "Claims.EqualClaimMitigationRule";
				break;
			case 1:
				Name = "Claims.StrongerClaimMitigationRule";
				break;
			case 2:
				Name = "Claims.MuchStrongerClaimMitigationRule";
				break;
			}
			Strength = MitigateBasedOnClaimDelta(maxMitigatableStrength, claimDelta);
		}

		/// <summary>
		/// The defending claim is the claim currently exercised over the same thing as the
		/// contesting claim; a missing contesting claim has no defending claim either.
		/// </summary>
		public ClaimMitigatedMoralRule(Game game, int maxMitigatableStrength, Claim contestingClaim)
			: this(game, maxMitigatableStrength, contestingClaim?.CurrentExercisedClaim, contestingClaim)
		{
		}

		private int MitigateBasedOnClaimDelta(int strength, int claimDelta)
		{
			// Works on the magnitude and then reapplies the sign, negated, so the result opposes
			// the input. Example: strength 6 with delta 1 uses column 1, table value 4, result -4.
			// Strength -5 with delta 0 uses column 2, value 3, result +3. Strength 0 gives 0.
			// Magnitudes of 9 or more throw, and the column is only valid for deltas from -2 to 2.
			int absoluteStrength = Math.Abs(strength);
			if (absoluteStrength < 9)
			{
				return ReductionLookupTable[absoluteStrength, 2 - claimDelta] * Math.Sign(strength) * -1;
			}
			throw new ArgumentOutOfRangeException("strength");
		}
	}
}
