/*
 * Tuning constants for the initial population: first-generation child counts, house size ranges
 * and marriage probabilities per house type. Any house type other than Ruling gets the Leading
 * values.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.Initialisation.InitialPopulation {
	#region Declaration

	internal static class InitialPopulationParams {

		#region Static fields

		public const int MinFirstGenChildren = 2;
		/// <summary>
		/// Used as the exclusive upper bound of Random.Next, so at most 4 first-generation children
		/// are created.
		/// </summary>
		public const int MaxFirstGenChildren = 5;

		public const int MinSizeRuling = 7;
		public const int MaxSizeRuling = 9;

		public const int MinSizeLeading = 10;
		public const int MaxSizeLeading = 13;


		/// <summary>
		/// The three values for each house type add up to 1. The Leading and Ruling shares are the
		/// thresholds for picking a nearby house, and the noble share is the remainder, which ends
		/// in a generated spouse.
		/// </summary>
		public const float ProbRulingMarryNoble = 0.5f;
		public const float ProbRulingMarryRuling = 0.4f;
		public const float ProbRulingMarryLeading = 0.1f;

		public const float ProbLeadingMarryNoble = 0.1f;
		public const float ProbLeadingMarryRuling = 0.5f;
		public const float ProbLeadingMarryLeading = 0.4f;

		public const int MaxChildren = 3;
		public const int MaxAge = 65;

		#endregion

		#region Static methods

		public static void GetHouseSizeRange(HouseType houseType, out int minSize, out int maxSize) {
			if (houseType == HouseType.Ruling) {
				minSize = MinSizeRuling;
				maxSize = MaxSizeRuling;
			} else {
				minSize = MinSizeLeading;
				maxSize = MaxSizeLeading;
			}
		}

		public static void GetProbMarry(HouseType houseType, out float probNoble, out float probRuling, out float probLeading) {
			if (houseType == HouseType.Ruling) {
				probNoble = ProbRulingMarryNoble;
				probRuling = ProbRulingMarryRuling;
				probLeading = ProbRulingMarryLeading;
			} else {
				probNoble = ProbLeadingMarryNoble;
				probRuling = ProbLeadingMarryRuling;
				probLeading = ProbLeadingMarryLeading;
			}
		}


		#endregion
	}

	#endregion
}
