/*
 * Static numeric helpers for the engine: primality, powers of two, sign-aware modulo, means and
 * standard deviations, piecewise-linear range mapping, arithmetic and geometric series formulas, a
 * weighted median, interpolation, segment intersection and angle, a cached table of 2^-x,
 * significant-digit rounding and diminishing-returns tables. The static constructor builds the
 * 2^-x table and the logger, and the runtime runs it before the class is first used. The
 * multi-segment LinearMap and LinearMapClamp overloads pick a segment and delegate to the
 * two-range versions. WeightedMedian orders its values and weights together through
 * Sorting.InsertionSort before walking them.
 */
using System;
using System.Collections.Generic;
using log4net;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Utility
{
	public static class ExtraMath
	{
		public const double Ln2	= 0.69314718056;

		private static readonly ILog Log;


		/// <summary>
		/// Trial division by 2 and 3, then by pairs of candidates up to the square root; e.g. 25
		/// passes the 2 and 3 checks and fails at i = 5.
		/// </summary>
		public static bool IsPrime(float n)
		{
			// Values up to 3 are prime exactly when above 1, so 2 and 3 return true and 1, 0 and
			// negatives return false.
			if (n <= 3)
				return (n>1);

			if (n % 2 == 0)
				return false;
			if (n % 3 == 0)
				return false;

			// Every prime above 3 is one less or one more than a multiple of 6, so testing i and i
			// + 2 with i stepping by 6 covers all remaining candidate divisors up to sqrt(n).
			for (int i = 5; n >= i * i; i = i + 6)
			{
				if (n % i == 0)
					return false;
				if (n % (i + 2) == 0)
					return false;
			}

			return true;
		}


		/// <summary>
		/// Doubles from 1 until reaching value; e.g. 5 steps through 1, 2, 4, 8 and returns 8, 8
		/// returns 8, and any value of 1 or less returns 1.
		/// </summary>
		public static int GetNextLargerOrEqualPowerOf2(int value)
		{
			int power = 1;
			int exponent = 0;

			while (power < value)
			{
				power = power<<1;
				++exponent;
			}

			return power;
		}


		/// <summary>
		/// Same doubling loop, but also reports how many doublings were made, so power equals
		/// 2^exponent; e.g. value 5 gives power 8 and exponent 3.
		/// </summary>
		public static void GetNextLargerOrEqualPowerOf2(int value, out int power, out int exponent)
		{
			power = 1;
			exponent = 0;

			while (power < value)
			{
				power = power<<1;
				++exponent;
			}
		}


		/// <summary>
		/// The result takes the sign of the modulus rather than of value, unlike C#'s %; e.g.
		/// Mod(-1, 5): -1 % 5 is -1, negative with a positive modulus, so 5 is added to give 4.
		/// </summary>
		public static int Mod(int value, int modulus)
		{
			int tmp = value % modulus;
			if( (tmp < 0 && modulus > 0) || (tmp > 0 && modulus < 0))
				tmp+=modulus;
			return tmp;
		}


		// algorithm from http://en.wikipedia.org/wiki/Fmod
		public static float Mod( float value, float modulus )
		{
			// Same sign correction as the integer overload, applied to the floating remainder;
			// e.g. Mod(-0.5f, 2f) gives -0.5 and then 1.5.
			var rem = value % modulus;

			if( (rem < 0 && modulus > 0) || (rem > 0 && modulus < 0) )
				rem += modulus;

			return rem;
		}


		/// <summary>
		/// An empty argument list divides 0 by 0 and yields NaN rather than throwing.
		/// </summary>
		public static float Avg( params float[] valueList )
		{
			float sum = 0;

			for( int i = 0; i < valueList.Length; i++ )
				sum += valueList[ i ];

			return sum / valueList.Length;
		}
		
		
		/// <summary>
		/// Population standard deviation: squared errors are divided by the count, not count - 1.
		/// E.g. {1, 3}: mean 2, squared errors 1 and 1, variance 1, stdDev 1. An empty list gives
		/// NaN for both outputs.
		/// </summary>
		public static void MeanStdDev( IList<float> valueList, out float mean, out float stdDev )
		{
			float sum = 0;
		
			for( int i = 0; i < valueList.Count; i++ )
				sum += valueList[i];
				
			mean = sum / valueList.Count;
			
			float sumSqErr = 0;
			
			for( int i = 0; i < valueList.Count; i++ )
			{
				float err = valueList[i] - mean;
				sumSqErr += err*err;
			}
			
			sumSqErr /= valueList.Count;
			
			stdDev = (float)Math.Sqrt( sumSqErr );
		}
		
		
		/// <summary>
		/// Only positive weights enter the sums in the first pass; the second pass multiplies each
		/// squared error by its weight, so a zero weight adds nothing there. E.g. values 1 and 3
		/// with weights 1 and 3: mean (1 + 9) / 4 = 2.5, variance (1 * 2.25 + 3 * 0.25) / 4 = 0.75.
		/// With no positive weight, sumWeight is 0 and both outputs are NaN.
		/// </summary>
		public static void MeanStdDev( IList<Weighted<float>> valueList, out float weightedMean, out float weightedStdDev )
		{
			// http://stackoverflow.com/a/2073452
			
			float sumWeight = 0f;
			float sumWeightTimesValue = 0f;
		
			for( int i = 0; i < valueList.Count; i++ )
			{
				if( valueList[i].Weight > 0 )
				{
					sumWeight += valueList[i].Weight;
					sumWeightTimesValue += valueList[i].Weight * valueList[i].Item;
				}
			}
						
			weightedMean = sumWeightTimesValue / sumWeight;
			
			float sumWeightTimesSqErr = 0;
			
			for( int i = 0; i < valueList.Count; i++ )
			{
				float err = valueList[i].Item - weightedMean;
				sumWeightTimesSqErr += valueList[i].Weight * err * err;
			}
			
			sumWeightTimesSqErr /= sumWeight;
			
			weightedStdDev = (float)Math.Sqrt( sumWeightTimesSqErr );
		}
		
		
		/// <summary>
		/// Logistic function mapping x into the range 0 to 1, with Sigmoid(0) = 0.5.
		/// </summary>
		public static float Sigmoid( this float x )
		{
			return 1f / (1f + (float)Math.Exp(-x));
		}


		public static float LargerOf( this float a, float b )
		{
			return Math.Max( a, b );
		}


		// Move x >= 0 by multiple of max so that it becomes < max
		public static float Repeat( float x, float max )
		{
			// Keeps the fractional part of x / max, scales it back by max and multiplies by the
			// sign of x; e.g. x = 7, max = 3: t = 2.333, fraction 0.333, result 1. A zero x gives
			// 0.
			var t = x / max;
			return (float)(t - Math.Floor(t)) * max * Math.Sign(x);
		}
		

		/// <summary>
		/// Unclamped linear map sending minRangeBase to minRangeTarget and maxRangeBase to
		/// maxRangeTarget; e.g. 15 mapped from [10, 20] to [0, 100] gives 50, and 25 gives 150. The
		/// target range may run downward, but the base range must be strictly increasing.
		/// </summary>
		public static float LinearMap( this float value,
		                               float minRangeBase, float maxRangeBase,
		                               float minRangeTarget, float maxRangeTarget )
		{
			if( minRangeBase >= maxRangeBase )
				throw new ArgumentException( "minRangeBase must be smaller than maxRangeBase" );
				
			return (value-minRangeBase) * ( (maxRangeTarget-minRangeTarget) / (maxRangeBase-minRangeBase) ) + minRangeTarget;
		}

		
		/// <summary>
		/// Clamps value into the base range before mapping, so the result stays between the target
		/// endpoints; e.g. 25 mapped from [10, 20] to [0, 100] gives 100.
		/// </summary>
		public static float LinearMapClamp( this float value,
		                               float minRangeBase, float maxRangeBase,
		                               float minRangeTarget, float maxRangeTarget )
		{
			if( minRangeBase >= maxRangeBase )
				throw new ArgumentException( "minRangeBase must be smaller than maxRangeBase" );
				
			return (Math.Min(maxRangeBase, Math.Max(minRangeBase, value))-minRangeBase) *
				( (maxRangeTarget-minRangeTarget) / (maxRangeBase-minRangeBase) ) + minRangeTarget;
		}
		
		
		/// <summary>
		/// Two-segment map through a middle point: values at or below midRangeBase use the lower
		/// segment and others the upper, neither clamped; e.g. bases 0, 10, 20 to targets 0, 100,
		/// 110: 5 gives 50 and 15 gives 105.
		/// </summary>
		public static float LinearMap( this float value,
		                               float minRangeBase, float midRangeBase, float maxRangeBase,
		                               float minRangeTarget, float midRangeTarget, float maxRangeTarget )
		{
			if( minRangeBase >= midRangeBase || midRangeBase >= maxRangeBase )
				throw new ArgumentException( "minRangeBase must be smaller than midRangeBase, and midRangeBase must be smaller than maxRangeBase" );

			if( value <= midRangeBase )
				return LinearMap( value, minRangeBase, midRangeBase, minRangeTarget, midRangeTarget );
			else
				return LinearMap( value, midRangeBase, maxRangeBase, midRangeTarget, maxRangeTarget );
		}

		
		/// <summary>
		/// Each half clamps to its own range, so a value below minRangeBase ends at minRangeTarget
		/// and one above maxRangeBase ends at maxRangeTarget.
		/// </summary>
		public static float LinearMapClamp( this float value,
		                               float minRangeBase, float midRangeBase, float maxRangeBase,
		                               float minRangeTarget, float midRangeTarget, float maxRangeTarget )
		{
			if( minRangeBase >= midRangeBase || midRangeBase >= maxRangeBase )
				throw new ArgumentException( "minRangeBase must be smaller than midRangeBase, and midRangeBase must be smaller than maxRangeBase" );

			if( value <= midRangeBase )
				return LinearMapClamp( value, minRangeBase, midRangeBase, minRangeTarget, midRangeTarget );
			else
				return LinearMapClamp( value, midRangeBase, maxRangeBase, midRangeTarget, maxRangeTarget );
		}
		

		/// <summary>
		/// Three-segment map over breakpoints r0 &lt; r1 &lt; r2 &lt; r3 onto t0 to t3; the segment
		/// is chosen by comparing value with r1 and then r2, and values outside [r0, r3] are
		/// extrapolated from the first or last segment.
		/// </summary>
		public static float LinearMap( this float value,
		                               float r0, float r1, float r2, float r3,
		                               float t0, float t1, float t2, float t3 )
		{
			if( r0 >= r1 || r1 >= r2 || r2 >= r3 )
				throw new ArgumentException();

			if( value <= r1 )
				return LinearMap( value, r0, r1, t0, t1 );
			else
				if( value <= r2 )
					return LinearMap( value, r1, r2, t1, t2 );
				else
					return LinearMap( value, r2, r3, t2, t3 );
		}
		
		
		/// <summary>
		/// Clamped three-segment map; the chosen segment's clamp keeps end values at t0 or t3.
		/// </summary>
		public static float LinearMapClamp( this float value,
		                               float r0, float r1, float r2, float r3,
		                               float t0, float t1, float t2, float t3 )
		{
			if( r0 >= r1 || r1 >= r2 || r2 >= r3 )
				throw new ArgumentException();

			if( value <= r1 )
				return LinearMapClamp( value, r0, r1, t0, t1 );
			else
				if( value <= r2 )
					return LinearMapClamp( value, r1, r2, t1, t2 );
				else
					return LinearMapClamp( value, r2, r3, t2, t3 );
		}
		
		
		/// <summary>
		/// Scans for the first inner breakpoint r[i] not below value and maps within [r[i-1],
		/// r[i]]; values past the last inner breakpoint use the final segment. E.g. r = {0, 10,
		/// 20}, t = {0, 5, 50}: 4 gives 2 and 15 gives 27.5. Breakpoints must be strictly
		/// increasing, and fewer than two entries makes the final index negative.
		/// </summary>
		public static float LinearMapClamp( this float value, float[] r, float[] t )
		{
			if( r.Length != t.Length )
				throw new ArgumentException();
		
			for( int i = 1; i < r.Length - 1; ++i )
			{
				if( value <= r[i] )
				{
					return LinearMapClamp( value, r[i-1], r[i], t[i-1], t[i] );
				}
			}
			
			return LinearMapClamp( value, r[ r.Length - 2 ], r[ r.Length - 1 ], t[ t.Length - 2 ], t[ t.Length - 1 ] );
		}


		/// <summary>
		/// a1 + (n - 1)d; e.g. a1 = 2, d = 3, n = 4 gives 11.
		/// </summary>
		public static float NthTermOfArithmeticSeries( float a1, float n, float d )
		{
			return a1 + (n - 1) * d;
		}


		/// <summary>
		/// Sum from the first and last terms; e.g. 2, 5, 8, 11 with n = 4 gives 4 * 13 / 2 = 26.
		/// </summary>
		public static float SumOfFirstNTermsOfArithmethicSeries( float a1, float an, float n )
		{
			return n * ( a1 + an ) / 2;
		}


		/// <summary>
		/// a * r^(n - 1); e.g. a = 3, r = 2, n = 4 gives 24.
		/// </summary>
		public static float NthTermOfGeometricSeries( float a, float r, float n )
		{
			return a * (float)Math.Pow( r, n - 1 );
		}


		/// <summary>
		/// Infinite-series sum, which converges only for |r| &lt; 1; e.g. a = 1, r = 0.5 gives 2,
		/// and r = 1 gives infinity.
		/// </summary>
		public static float SumOfGeometricSeries( float a, float r )
		{
			return a / ( 1 - r );
		}


		/// <summary>
		/// e.g. a = 3, r = 2, n = 3 gives 3 * (1 - 8) / (1 - 2) = 21; r = 1 divides 0 by 0 and
		/// gives NaN.
		/// </summary>
		public static float SumOfFirstNTermsofGeometricSeries( float a, float r, float n )
		{
			return a * ( 1 - (float)Math.Pow( r, n ) ) / ( 1 - r );
		}


		/// <summary>
		/// After the paired sort, the loop subtracts each weight from half the total; the first
		/// value whose cumulative weight passes half is returned, and landing exactly on half
		/// averages that value and the next by their weights. E.g. values {1, 2, 3}, weights {1, 1,
		/// 2}: half is 2 and reaches exactly 0 after the second value, so the result is (2 * 1 + 3
		/// * 2) / 3 = 2.67.
		/// </summary>
		public static float WeightedMedian( this IList<float> valueList, IList<float> weightList )
		{
			if( valueList == null )
				throw new ArgumentNullException( "valueList" );

			if( weightList == null )
				throw new ArgumentNullException( "weightList" );

			if( valueList.Count == 0 )
				throw new ArgumentOutOfRangeException( "valueList", "Cannot find the weighted median of an empty list of values" );

			if( valueList.Count != weightList.Count )
				throw new ArgumentOutOfRangeException( "weightList", "There must be one (and only one) weight for each value" );

			Sorting.InsertionSort( valueList, weightList );// Ascending

			float weightSumHalved = 0;

			for( int i= 0; i < weightList.Count; ++i )
			{
				if( weightList[i] < 0 )
					throw new ArgumentOutOfRangeException( "weightList", "A value cannot have a negative weight" );
					
				weightSumHalved += weightList[i];
			}

			weightSumHalved /= 2;

			for( int i= 0; i < valueList.Count; ++i )
			{
				weightSumHalved -= weightList[i];

				if( weightSumHalved < 0 ) // weight of i and lower indices > 50%
					return valueList[i];

				// Exact equality places the median between this value and the next, so they are
				// weight-averaged; at the last index there is no next value to blend.
				if( weightSumHalved == 0 )
				{
					if( i == valueList.Count - 1 )
						return valueList[i];
					else
						return ( valueList[i] *      weightList[i]
						       + valueList[i+1] * weightList[i+1] )
						       / ( weightList[i] + weightList[i+1] );
				}
			}

			throw new Exception("Unexpected state");
		}
		
		
		/// <summary>
		/// Returns 0 when the weights sum to zero, including for an empty list; unlike MeanStdDev,
		/// non-positive weights are included in both sums.
		/// </summary>
		public static float Mean( IList<Weighted<float>> valueList )
		{
			float sum = 0;
			float weightSum = 0;
			
			for( int i=0; i<valueList.Count; ++i )
			{
				sum += valueList[i].Item * valueList[i].Weight;
				weightSum += valueList[i].Weight;
			}

			if( weightSum == 0 )
				return 0;
			
			return sum / weightSum;
		}


		/// <summary>
		/// Inverse hyperbolic tangent as half of ln(1 + x) - ln(1 - x); defined for -1 &lt; x &lt;
		/// 1, where x = 1 or -1 gives an infinity and |x| &gt; 1 gives NaN.
		/// </summary>
		public static double ATanh( double x )
		{
			return ( Math.Log( 1+x ) - Math.Log( 1-x ) ) / 2;
		}
		
		
		/// <summary>
		/// t = 0 gives x and t = 1 gives y, while t outside [0, 1] extrapolates; e.g. Lerp(10, 20,
		/// 0.25) = 7.5 + 5 = 12.5.
		/// </summary>
		public static double Lerp( double x, double y, double t )
		{
			return x*(1-t) + y*t;
		}

		public static float Lerp( float x, float y, float t )
		{
			return x*(1-t) + y*t;
		}


		/// <summary>
		/// Interpolates over t in [-1, 1]: -1 gives x, 0 the midpoint and 1 gives y; e.g. x = 10, y
		/// = 20, t = 0 gives 15. The parameter order puts t first.
		/// </summary>
		public static float ExtLerp( float t, float x, float y )
		{
			if( t < -1 || t > 1 )
				throw new ArgumentOutOfRangeException();

			return 0.5f*(y-x)*(1+t) + x;
		}
		
	
		public static double RadiansToDegrees( double r )
		{
			return r * 180 / Math.PI;
		}

		public static double DegreesToRadians( double r )
		{
			return r * Math.PI / 180;
		}

		/// <summary>
		/// ua and ub are each crossing point's fraction along segment 1 and segment 2, and both
		/// must lie in [0, 1], endpoints included. Parallel or collinear segments, even overlapping
		/// ones, report no intersection because the denominator is zero.
		/// </summary>
		public static bool IsIntersectionBetween(double l1p1X, double l1p1Y, double l1p2X, double l1p2Y, double l2p1X, double l2p1Y, double l2p2X, double l2p2Y)
		{
			double uaTop = (l1p1Y - l2p1Y) * (l2p2X - l2p1X) - (l1p1X - l2p1X) * (l2p2Y - l2p1Y);
			double bottom = (l1p2X - l1p1X) * (l2p2Y - l2p1Y) - (l1p2Y - l1p1Y) * (l2p2X - l2p1X);
			if (bottom == 0) 
			{
				// line segments are parallel/coincident
				return false;
			}
			double ua = uaTop / bottom;
			uaTop = (l1p1Y - l2p1Y) * (l1p2X - l1p1X) - (l1p1X - l2p1X) * (l1p2Y - l1p1Y);
			double ub =       uaTop / bottom;
			if (ua < 0 || ua > 1 || ub < 0 || ub > 1)	
			{
				// Found intersection not within both segments
				return false;
			}
			return true;
		}

		/// <summary>
		/// Unsigned angle in degrees between the two directions, in [0, 180]. Atan2 gives each
		/// direction in (-pi, pi], so the raw difference can approach 360 and is folded back; e.g.
		/// directions of 170 and -170 degrees differ by 340 and give 20.
		/// </summary>
		public static double GetAngleBetween(double l1p1X, double l1p1Y, double l1p2X, double l1p2Y, double l2p1X, double l2p1Y, double l2p2X, double l2p2Y)
		{
			double angleL1 = Math.Atan2(l1p2Y - l1p1Y, l1p2X - l1p1X);
			double angleL2 = Math.Atan2(l2p2Y - l2p1Y, l2p2X - l2p1X);
			double angle = Math.Abs(RadiansToDegrees(angleL1 - angleL2));
			if (angle > 180)
				return 360 - angle;
			else
				return angle;
		}


		/// <summary>
		/// The table covers x from 0 up to, but not including, 60 in steps of 0.1, so it holds 600
		/// entries.
		/// </summary>
		private const int Get1div2toXLookupTable_MaxX = 60;
		private const int Get1div2toXLookupTable_IncrementsPerInteger = 10;
		private static readonly float[] Get1div2toXLookupTable;


		/// <summary>
		/// Entry i holds 2^(-i/10), so index 10 is 0.5 and index 20 is 0.25.
		/// </summary>
		static ExtraMath()
		{
			Log = LogManager.GetLogger(typeof(ExtraMath));
			
			Get1div2toXLookupTable = new float[ (int)(Get1div2toXLookupTable_MaxX * Get1div2toXLookupTable_IncrementsPerInteger) ];
			
			for( int i = 0; i < Get1div2toXLookupTable.Length; ++i )
			{
				Get1div2toXLookupTable[i] = (float)(1.0 / Math.Pow(2, i / (double)Get1div2toXLookupTable_IncrementsPerInteger));
			}			
		}

	
		/// <summary>
		/// Integer x reads every tenth entry and gives 2^-x for 0 &lt;= x &lt; 60; e.g. x = 3 reads
		/// index 30 and returns 0.125. Negative x, or x of 60 or more, returns 0.
		/// </summary>
		public static float Get1div2toX( int x )
		{
			int i = x * Get1div2toXLookupTable_IncrementsPerInteger;
			
			if( i < 0 || i >= Get1div2toXLookupTable.Length )
			{
				// Too high or low for a value that makes a meaningful difference
				
				return 0;
			}
			
			return Get1div2toXLookupTable[i];
		}

		
		public static float Get1div2toX( float x )
		{
			// The cast truncates toward zero, so positive x is rounded down to a tenth; e.g. 1.27
			// reads index 12 and returns 2^-1.2. Inputs between -0.1 and 0 truncate to index 0 and
			// return 1.
			int i = (int)( x * Get1div2toXLookupTable_IncrementsPerInteger );
			
			if( i < 0 || i >= Get1div2toXLookupTable.Length )
			{
				// Too high or low for a value that makes a meaningful difference
				
				return 0;
			}
			
			return Get1div2toXLookupTable[i];
		}


		/// <summary>
		/// Min is tested before max, so with min greater than max a value below min returns min.
		/// </summary>
		public static T Clamp<T>(T value, T min, T max)
			where T : IComparable<T>
		{
			if( value.CompareTo(min) < 0 )
				return min;
			
			if( value.CompareTo(max) > 0 )
				return max;
			
			return value;
		}


		/// <summary>
		/// Keeps the leading numDigits decimal digits and zeroes the rest by integer division,
		/// truncating rather than rounding; the increments constant, 10, serves as the base. E.g.
		/// 12999 with 2 digits: 5 digits counted, 3 removed, factor 1000, result 12000. The sign is
		/// removed first and restored at the end.
		/// </summary>
		public static int RoundToSignificantDigits( this int value, int numDigits )
		{
			bool isNeg = value < 0;
			
			if( isNeg )
				value *= -1;

			int v = value;
			int numDigitsInValue = 0;
			
			while( v >= 1 )
			{
				++numDigitsInValue;
				v /= Get1div2toXLookupTable_IncrementsPerInteger;
			}
			
			int numDigitsToRemove = Math.Max(0,numDigitsInValue - numDigits);
			
			if( numDigitsToRemove > 0 )
			{
				int factor = 1;
				
				for( int i = 0; i < numDigitsToRemove; ++i )
					factor *= Get1div2toXLookupTable_IncrementsPerInteger;
				
				value /= factor;
				value *= factor;
			}
			
			if( isNeg )
				value *= -1;
			
			return value;
		}


		/// <summary>
		/// Entry i is 1 + m + m^2 + ... + m^i for multiplier m; e.g. 0.5 gives 1, 1.5, 1.75, 1.875.
		/// numEntries must be at least 1 because entry 0 is always written.
		/// </summary>
		public static float[] GetDiminishingReturnsLookupTable( int numEntries, float multiplier )
		{
			float[] lookupTable = new float[numEntries];
			
			lookupTable[0] = 1;
			
			float incrementalRewardMult = 1;
			
			for( int i = 1; i < lookupTable.Length; ++i )
			{
				incrementalRewardMult *= multiplier;
				
				lookupTable[i] = lookupTable[i-1] + incrementalRewardMult;
			}

			return lookupTable;
		}


		/// <summary>
		/// Double-precision form of the same cumulative table that can be rebuilt and read at
		/// fractional indices by interpolating between neighbouring entries.
		/// </summary>
		public class DiminishingReturnsTable
		{
			public int NumEntries { get; private set; }
			
			private List<double> Table;
			
			public DiminishingReturnsTable( int numEntries, double incrementalMultiplier )
			{
				Initialize( numEntries, incrementalMultiplier );
			}
			
			
			/// <summary>
			/// Clears and reuses any existing list, so repeated calls rebuild the table in the same
			/// list. Entry 0 is always added, so the list has one entry even when numEntries is 0
			/// or less, while NumEntries keeps the given count.
			/// </summary>
			public void Initialize( int numEntries, double incrementalMultiplier )
			{
				NumEntries = numEntries;

				if( Table == null )
					Table = new List<double>();
				else
					Table.Clear();

				Table.Add( 1 );
				
				var incremental = 1.0;
				
				for( int i = 1; i < NumEntries; ++i )
				{
					incremental *= incrementalMultiplier;
					
					Table.Add( incremental + Table[i-1] );
				}
			}
			
			
			/// <summary>
			/// Negative indices return 0, indices at or past the last entry return the last entry,
			/// and others interpolate; e.g. multiplier 0.5 and Get(1.5) give 1.5 * 0.5 + 1.75 * 0.5
			/// = 1.625.
			/// </summary>
			public double Get( double entryIndex )
			{
				if( entryIndex < 0 )
					return 0;

				int floor = (int)Math.Floor( entryIndex );
				
				if( floor >= NumEntries - 1 )
					return Table[NumEntries-1];
				
				var t = entryIndex - floor;
				
				return Table[floor]   * (1-t) +
				       Table[floor+1] * (  t);
			}
		}


		/// <summary>
		/// Scales the magnitude into [0.1, 1) with scale = 10^(floor(log10|d|) + 1), rounds there
		/// to the requested decimals and scales back; e.g. 1234.5 with 2 digits: scale 10000,
		/// 0.12345 rounds to 0.12, result 1200. Zero returns early because log10(0) is negative
		/// infinity.
		/// </summary>
		public static float RoundToSignificantDigits(float d, int digits)
		{
			if (d == 0.0f)
				return d;

			double scale = Math.Pow( 10, Math.Floor( Math.Log10( Math.Abs( d ) ) ) + 1 );
			
			return (float)( scale * Math.Round( d / scale, digits ) );
		}


		/// <summary>
		/// Same scaling without narrowing to float; Math.Round's default rounds midpoints to even,
		/// so 0.125 at 2 digits becomes 0.12.
		/// </summary>
		public static double RoundToSignificantDigits(double d, int digits)
		{
			if (d == 0)
			    return d;

			double scale = Math.Pow( 10, Math.Floor( Math.Log10( Math.Abs( d ) ) ) + 1 );
			
			return scale * Math.Round( d / scale, digits );
		}
	}
}
