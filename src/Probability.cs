/*
 * Turns weight lists into random indices or outcomes, converts a time count into a per-unit
 * chance, and draws clamped normal samples, all through the one Random held in
 * RandomNumberGenerator. Each weighted method sums the weights, scales NextDouble by that sum and
 * walks the list subtracting weights until the remainder falls below one. The last index is
 * returned without a test, so rounding leftovers land there. The variants differ in input type, in
 * whether bad weights throw, assert or are skipped, and in what an all-zero list yields. The
 * generic overload and the SoftMax variant both reuse the IList<double> overload.
 */
using Telmetra.StarDynasties.Engine.Diagnostics;

namespace Telmetra.StarDynasties.Engine
{
	using System;
	using System.Collections.Generic;
	using Error = Diagnostics.Error;

	public class Probability
	{
		public Random RandomNumberGenerator
		{
			get;
			private set;
		}


		public Probability(Random random)
		{
			UseRandomNumberGenerator(random);
		}


		/// <summary>
		/// Returns the reciprocal capped at 1: 4 gives 0.25, and 0.5 gives 2, which is capped to 1.
		/// </summary>
		public static double FromMTTH(double timeunits)
		{
			return Math.Min(1.0, 1.0 / timeunits);
		}

		public static float FromMTTH(float timeunits)
		{
			return Math.Min(1f, 1f / timeunits);
		}

		/// <summary>
		/// A null argument is ignored and the current generator is kept.
		/// </summary>
		public void UseRandomNumberGenerator(Random random)
		{
			if (random != null)
				RandomNumberGenerator = random;
		}



		public int WeightedOutcome(double[] weightList)
		{
			if (weightList == null)
				throw new System.ArgumentNullException("weightList");
			if (weightList.Length == 0)
				throw new System.ArgumentOutOfRangeException("weightList", "Cannot identify the weighted outcome of a list containing zero possibilities");

			// Negative weights throw while summing, before any draw. An all-zero list leaves a sum
			// of 0, so selection is 0, no test 0 < 0 passes and the last index is returned.
			double sum = 0;
			for (int i = 0; i < weightList.Length; i++)
			{
				if (weightList[i] < 0)
					throw new System.ArgumentOutOfRangeException("weightList", "An outcome cannot have a negative weight");

				sum += weightList[i];
			}

			// Example with weights 2, 1, 1 and NextDouble 0.6: selection is 2.4, which is not
			// below 2, leaving 0.4, which is below 1, so index 1 is returned.
			double selection = RandomNumberGenerator.NextDouble() * sum;
			for (int i = 0; i < weightList.Length - 1; i++)
			{
				if (selection < weightList[i])
					return i;
				selection -= weightList[i];
			}
			return weightList.Length - 1;
		}

		public int WeightedOutcome(float[] weightList)
		{
			if (weightList == null)
				throw new System.ArgumentNullException("weightList");
			if (weightList.Length == 0)
				throw new System.ArgumentOutOfRangeException("weightList", "Cannot identify the weighted outcome of a list containing zero possibilities");

			float sum = 0;
			for (int i = 0; i < weightList.Length; i++)
			{
				if (weightList[i] < 0)
					throw new System.ArgumentOutOfRangeException("weightList", "An outcome cannot have a negative weight");

				sum += weightList[i];
			}

			// Same walk as the double overload, done in float precision.
			float selection = ((float) RandomNumberGenerator.NextDouble()) * sum;
			for (int i = 0; i < weightList.Length - 1; i++)
			{
				if (selection < weightList[i])
					return i;
				selection -= weightList[i];
			}
			return weightList.Length - 1;
		}

		public int WeightedOutcomeDefaultFirst(float[] weightList)
		{
			// Unlike WeightedOutcome, input is checked with Error.Assert rather than argument
			// exceptions, and NaN and infinite weights are checked as well.
			Error.Assert(weightList != null, "weightList is null");
			Error.Assert(weightList.Length != 0, "weightList is an empty array");

			float sum = 0;
			for (int i = 0; i < weightList.Length; i++)
			{
				Error.Assert(!Single.IsNaN(weightList[i]), "A weight is NaN");
				Error.Assert(!Single.IsInfinity(weightList[i]), "A weight is Infinity");
				Error.Assert(weightList[i] >= 0f, "A weight is negative");
				sum += weightList[i];
			}

			// An all-zero list yields index 0 instead of the last index that the plain walk would
			// give.
			if (sum == 0)
				return 0;

			float selection = ((float) RandomNumberGenerator.NextDouble()) * sum;
			for (int i = 0; i < weightList.Length - 1; i++)
			{
				if (selection < weightList[i])
					return i;
				selection -= weightList[i];
			}
			return weightList.Length - 1;
		}



		/// <summary>
		/// The IList overloads follow the same steps as the array overloads, so list-backed callers
		/// need not copy into an array.
		/// </summary>
		public int WeightedOutcome(IList<double> weightList)
		{
			if (weightList == null)
				throw new System.ArgumentNullException("weightList");
			if (weightList.Count == 0)
				throw new System.ArgumentOutOfRangeException("weightList", "Cannot identify the weighted outcome of a list containing zero possibilities");

			double sum = 0;
			for (int i = 0; i < weightList.Count; i++)
			{
				if (weightList[i] < 0)
					throw new System.ArgumentOutOfRangeException("weightList", "An outcome cannot have a negative weight");

				sum += weightList[i];
			}

			double selection = RandomNumberGenerator.NextDouble() * sum;
			for (int i = 0; i < weightList.Count - 1; i++)
			{
				if (selection < weightList[i])
					return i;
				selection -= weightList[i];
			}
			return weightList.Count - 1;
		}

		public int WeightedOutcome(IList<float> weightList)
		{
			if (weightList == null)
				throw new System.ArgumentNullException("weightList");
			if (weightList.Count == 0)
				throw new System.ArgumentOutOfRangeException("weightList", "Cannot identify the weighted outcome of a list containing zero possibilities");

			float sum = 0;
			for (int i = 0; i < weightList.Count; i++)
			{
				if (weightList[i] < 0)
					throw new System.ArgumentOutOfRangeException("weightList", "An outcome cannot have a negative weight");

				sum += weightList[i];
			}

			float selection = ((float) RandomNumberGenerator.NextDouble()) * sum;
			for (int i = 0; i < weightList.Count - 1; i++)
			{
				if (selection < weightList[i])
					return i;
				selection -= weightList[i];
			}
			return weightList.Count - 1;
		}

		/// <summary>
		/// Turns scores into softmax probabilities at temperature t before drawing: each score
		/// becomes exp(w/t - m), divided by the sum of all terms. Subtracting the largest scaled
		/// score m keeps every exponent at or below 0, so Exp cannot overflow. Example with 1 and 2
		/// at t = 1: m is 2, the terms are about 0.368 and 1, the sum is 1.368, and the
		/// probabilities are about 0.269 and 0.731. Negative scores are allowed here because every
		/// exponential is positive.
		/// </summary>
		public int WeightedOutcomeSoftMax(IList<float> weightList, float t)
		{
			if (weightList == null)
				throw new System.ArgumentNullException("weightList");
			if (weightList.Count == 0)
				throw new System.ArgumentOutOfRangeException("weightList", "Cannot identify the weighted outcome of a list containing zero possibilities");

			double e, s = 0, m = double.NegativeInfinity;
			var wl = new List<double>();
			for (int i = 0; i < weightList.Count; i++)
				m = Math.Max(m, (double) weightList[i] / t);
			for (int i = 0; i < weightList.Count; i++)
			{
				e = Math.Exp((double) weightList[i] / t - m);
				s += e;
				wl.Add(e);
			}

			for (int i = 0; i < wl.Count; i++)
				wl[i] /= s;

			// The cast selects the IList<double> overload, which draws from the normalized values
			// that sum to about 1.
			return WeightedOutcome((IList<double>) wl);
		}

		public int WeightedOutcomeDefaultFirst(IList<float> weightList)
		{
			if (weightList == null)
				throw new System.ArgumentNullException("weightList");
			if (weightList.Count == 0)
				throw new System.ArgumentOutOfRangeException("weightList", "Cannot identify the weighted outcome of a list containing zero possibilities");

			float sum = 0;
			for (int i = 0; i < weightList.Count; i++)
			{
				if (weightList[i] < 0)
					throw new System.ArgumentOutOfRangeException("weightList", "An outcome cannot have a negative weight");

				sum += weightList[i];
			}

			if (sum == 0)
				return 0;

			float selection = ((float) RandomNumberGenerator.NextDouble()) * sum;
			for (int i = 0; i < weightList.Count - 1; i++)
			{
				if (selection < weightList[i])
					return i;
				selection -= weightList[i];
			}
			return weightList.Count - 1;
		}

		/// <summary>
		/// Negative weights are left out of the sum instead of throwing, and the walk steps over
		/// any weight that is not positive, so those weights take no share of the selection.
		/// </summary>
		public int WeightedOutcomeDefaultFirstSafe(IList<float> weightList)
		{
			if (weightList == null)
				throw new System.ArgumentNullException("weightList");
			if (weightList.Count == 0)
				throw new System.ArgumentOutOfRangeException("weightList", "Cannot identify the weighted outcome of a list containing zero possibilities");

			float sum = 0;
			for (int i = 0; i < weightList.Count; i++)
			{
				if (weightList[i] >= 0)
					sum += weightList[i];
			}

			// With no positive weight the sum stays 0 and index 0 is returned.
			if (sum == 0)
				return 0;

			float selection = ((float) RandomNumberGenerator.NextDouble()) * sum;
			for (int i = 0; i < weightList.Count - 1; i++)
			{
				if (weightList[i] > 0)
				{
					if (selection < weightList[i])
						return i;
					selection -= weightList[i];
				}
			}
			return weightList.Count - 1;
		}



		/// <summary>
		/// Requires exactly one weight per outcome, then maps the index chosen by the
		/// IList&lt;double&gt; overload back to its outcome.
		/// </summary>
		public T WeightedOutcome<T>(IList<double> weightList, IList<T> outcomeList)
		{
			if (outcomeList == null)
				throw new System.ArgumentNullException("outcomeList");
			if (outcomeList.Count == 0)
				throw new System.ArgumentOutOfRangeException("outcomeList", "Cannot identify the weighted outcome of a list containing zero possibilities");
			if (weightList == null || outcomeList.Count != weightList.Count)
				throw new System.ArgumentOutOfRangeException("weightedList", "There must be one (and only one) weight for each possible outcome");

			return outcomeList[WeightedOutcome(weightList)];
		}



		public double GenerateFromNormalDistribution()
		{
			// Get two random numbers in the range [-1, 1] that lie within the unit circle
			double x1, x2, w;
			// Marsaglia polar method: points are drawn in the square until one falls strictly
			// inside the unit circle, and x1 times sqrt(-2 ln w / w) is then a standard normal
			// sample.
			do
			{
				x1 = RandomNumberGenerator.NextDouble() * 2.0 - 1.0;
				x2 = RandomNumberGenerator.NextDouble() * 2.0 - 1.0;
				w = x1 * x1 + x2 * x2;
			}
			while (w >= 1.0);

			// Clamp to three standard deviations and scale to [-1, 1]
			double result = Math.Max(-3.0, Math.Min(3.0, x1 * Math.Sqrt((-2.0 * Math.Log(w)) / w)));
			// Example: a sample of 1.5 returns 0.5, and anything beyond three standard deviations
			// returns exactly -1 or 1.
			return result / 3.0;
		}
	}
}
