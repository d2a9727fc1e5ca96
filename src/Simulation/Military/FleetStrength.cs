/*
 * Holds a fleet's strength as three float components, one per vessel class (bomber, interceptor,
 * frigate), in an immutable value type that can be persisted and appended to text. Every
 * arithmetic operator works component by component and builds its result through the main
 * constructor, so each result passes the same NaN check. The ordering operators compare only the
 * summed Total. Display goes through ToString with rounding, through AppendTo with MilitaryDom's
 * class elements, or through AsNonDefaultText, whose private helper color-codes the values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Simulation.Military
{
	public struct FleetStrength : IEquatable<FleetStrength>, IPersistable, ITextAppendable
	{
		/// <summary>
		/// Some helper stuff that wraps up the equivalent stuff assigned in MilitaryDom. Can't do it in 
		/// the MilitaryDom class itself because of reference cycles in static constructors.
		/// </summary>
		public static readonly RGBColor BomberColor = MilitaryDom.BomberColor;
		public static readonly RGBColor InterceptorColor = MilitaryDom.InterceptorColor;
		public static readonly RGBColor FrigateColor = MilitaryDom.FrigateColor;
		public static readonly SimpleTextElement BomberElement = MilitaryDom.BomberElement;
		public static readonly SimpleTextElement InterceptorElement = MilitaryDom.InterceptorElement;
		public static readonly SimpleTextElement FrigateElement = MilitaryDom.FrigateElement;

		/// <summary>
		/// Starting point for sums and the threshold for strength tests; comparing against it with
		/// &gt; asks whether Total is positive.
		/// </summary>
		public static readonly FleetStrength Zero = new FleetStrength(0, 0, 0);

		/// <summary>
		/// Read-only view of the class elements in bomber, interceptor, frigate order, so callers
		/// cannot change the backing list.
		/// </summary>
		public static IList<SimpleTextElement> VesselElement
		{
			get;
			private set;
		}
		/// <summary>
		/// Static initializers run in text order, so this list must stay below the element fields;
		/// placed above them, it would capture null entries.
		/// </summary>
		private static List<SimpleTextElement> _VesselElement = new List<SimpleTextElement> { BomberElement, InterceptorElement, FrigateElement };

		static FleetStrength()
		{
			VesselElement = _VesselElement.AsReadOnly();
		}

		[PersistableProperty]
		public float B
		{
			get;
			private set;
		}

		[PersistableProperty]
		public float I
		{
			get;
			private set;
		}

		[PersistableProperty]
		public float F
		{
			get;
			private set;
		}

		public float Bomber
		{
			get
			{
				return B;
			}
		}

		public float Interceptor
		{
			get
			{
				return I;
			}
		}

		public float Frigate
		{
			get
			{
				return F;
			}
		}

		/// <summary>
		/// Plain sum, so negative components lower it; for (6, 3, 1) it is 10.
		/// </summary>
		public float Total
		{
			get
			{
				return B + I + F;
			}
		}

		/// <summary>
		/// For (6, 3, 1) this is 6 / 10 = 0.6; with a nonzero Total the three ratios add up to
		/// about 1.
		/// </summary>
		public float RatioB
		{
			get
			{
				return B / Total;
			}
		}

		public float RatioI
		{
			get
			{
				return I / Total;
			}
		}

		public float RatioF
		{
			get
			{
				return F / Total;
			}
		}

		/// <summary>
		/// Is it NOT some imaginary strength?
		/// </summary>
		public bool IsReal
		{
			get
			{
				return B >= 0 && I >= 0 && F >= 0;
			}
		}

		/// <summary>
		/// True when any class reaches 0.5, so a value like (10, 0, 0) counts as true because
		/// it rounds to a nonzero total.
		/// </summary>
		public bool IsNonZeroRounded
		{
			get
			{
				// Each component is tested alone, so (0.4, 0.4, 0.4) is false even though its
				// Total is 1.2.
				return B >= 0.5f || I >= 0.5f || F >= 0.5f;
			}
		}

		public float this[Vessel vesselType]
		{
			get
			{
				if (vesselType == Vessel.Bomber)
				{
					return B;
				}
				else if (vesselType == Vessel.Interceptor)
				{
					return I;
				}
				return F;
			}
		}

		public FleetStrength(float bomber, float interceptor, float frigate)
			: this()
		{
			// Only NaN is rejected; negative and infinite values are accepted. Because every
			// operator comes through here, a NaN result surfaces as an ArgumentException naming
			// the component.
			if (Single.IsNaN(bomber))
			{
				throw new ArgumentException("Value is NaN", "bomber");
			}
			if (Single.IsNaN(interceptor))
			{
				throw new ArgumentException("Value is NaN", "interceptor");
			}
			if (Single.IsNaN(frigate))
			{
				throw new ArgumentException("Value is NaN", "frigate");
			}
			this.B = bomber;
			this.I = interceptor;
			this.F = frigate;
		}

		/// <summary>
		/// Splits a total evenly: 9 gives (3, 3, 3).
		/// </summary>
		public FleetStrength(float total)
			: this(total / 3, total / 3, total / 3)
		{
		}

		public override string ToString()
		{
			return ToString(1);
		}

		public override bool Equals(object obj)
		{
			return obj != null && obj is FleetStrength && Equals((FleetStrength)obj);
		}

		public override int GetHashCode()
		{
			return
				((unchecked((17 * 23) + B.GetHashCode()) * 23 + I.GetHashCode()) * 23) + F.GetHashCode();
		}

		public bool Equals(FleetStrength other)
		{
			// Exact float comparison per component. Ordering uses Totals instead, so (1, 0, 0) and
			// (0, 1, 0) are neither < nor > yet not ==.
			return this.B == other.B && this.I == other.I && F == other.F;
		}

		public void AppendTo(LazyText text, TextContext context)
		{
			text.Append(B).Append(MilitaryDom.BomberElement).Append(" ");
			text.Append(I).Append(MilitaryDom.InterceptorElement).Append(" ");
			text.Append(F).Append(MilitaryDom.FrigateElement);
		}

		public string ToString(int numDecimalPlaces)
		{
			 return System.Math.Round(B, numDecimalPlaces).ToString() + "B " +
					System.Math.Round(I, numDecimalPlaces) + "I " +
					System.Math.Round(F, numDecimalPlaces) + "F ";
		}

		public ITextAppendable AsNonDefaultText(bool signed = true, int maxDecimalPlaces = 0)
		{
			return new FleetStrengthText(B, I, F, signed, maxDecimalPlaces);
		}

		public static FleetStrength operator -(FleetStrength a, FleetStrength b)
		{
			return new FleetStrength(a.B - b.B, a.I - b.I, a.F - b.F);
		}

		public static FleetStrength operator +(FleetStrength a, FleetStrength b)
		{
			return new FleetStrength(a.B + b.B, a.I + b.I, a.F + b.F);
		}

		public static FleetStrength operator *(FleetStrength a, FleetStrength b)
		{
			return new FleetStrength(a.B * b.B, a.I * b.I, a.F * b.F);
		}

		public static FleetStrength operator *(FleetStrength s, float x)
		{
			return new FleetStrength(s.B * x, s.I * x, s.F * x);
		}

		public static FleetStrength operator *(float x, FleetStrength s)
		{
			return new FleetStrength(s.B * x, s.I * x, s.F * x);
		}

		public static FleetStrength operator /(FleetStrength a, FleetStrength b)
		{
			// A zero divisor component yields 0 for that component: (4, 6, 8) / (2, 0, 4) gives
			// (2, 0, 2).
			return new FleetStrength(b.B == 0 ? 0 : a.B / b.B, b.I == 0 ? 0 : a.I / b.I, b.F == 0 ? 0 : a.F / b.F);
		}

		public static FleetStrength operator /(FleetStrength s, float x)
		{
			// Here x must be nonzero whenever any component is zero, because 0 / 0 is NaN and the
			// constructor throws.
			return new FleetStrength(s.B / x, s.I / x, s.F / x);
		}

		public static bool operator >(FleetStrength a, FleetStrength b)
		{
			// Class mix is ignored: (10, 0, 0) > (3, 3, 3) is true.
			return a.Total > b.Total;
		}

		public static bool operator >=(FleetStrength a, FleetStrength b)
		{
			return a.Total >= b.Total;
		}

		public static bool operator <(FleetStrength a, FleetStrength b)
		{
			return a.Total < b.Total;
		}

		public static bool operator <=(FleetStrength a, FleetStrength b)
		{
			return a.Total <= b.Total;
		}

		public static bool operator ==(FleetStrength a, FleetStrength b)
		{
			return a.Equals(b);
		}

		public static bool operator !=(FleetStrength a, FleetStrength b)
		{
			return !(a.Equals(b));
		}

		public static FleetStrength MaxEachElement(FleetStrength a, FleetStrength b)
		{
			return new FleetStrength(Math.Max(a.B, b.B), Math.Max(a.I, b.I), Math.Max(a.F, b.F));
		}

		public static FleetStrength MinEachElement(FleetStrength a, FleetStrength b)
		{
			return new FleetStrength(Math.Min(a.B, b.B), Math.Min(a.I, b.I), Math.Min(a.F, b.F));
		}

		public FleetStrength Rounded()
		{
			// Math.Round rounds halves to even, so (2.5, 3.5, 0.4) becomes (2, 4, 0).
			return new FleetStrength((float)Math.Round(this.B), (float)Math.Round(this.I), (float)Math.Round(this.F));
		}

		public FleetStrength ToReal()
		{
			// (-2, 5, 1) becomes (0, 5, 1), for which IsReal is true.
			return new FleetStrength(Math.Max(0, this.B), Math.Max(0, this.I), Math.Max(0, this.F));
		}

		private class FleetStrengthText : IPersistable, ITextAppendable
		{
			private readonly float B;
			private readonly float I;
			private readonly float F;
			private readonly bool Signed;
			private readonly int MaxDecimalPlaces;
			public FleetStrengthText(float b, float i, float f, bool signed = true, int maxDecimalPlaces = 0)
			{
				B = b;
				I = i;
				F = f;
				Signed = signed;
				MaxDecimalPlaces = maxDecimalPlaces;
			}

			public void AppendTo(LazyText text, TextContext context)
			{
				// Signed mode uses the sign-showing color coding, the other mode the plain one;
				// both keep AppendTo's order and spacing.
				if (Signed)
				{
					text.AppendColorCodedSigned(B, MaxDecimalPlaces).Append(MilitaryDom.BomberElement).Append(" ");
					text.AppendColorCodedSigned(I, MaxDecimalPlaces).Append(MilitaryDom.InterceptorElement).Append(" ");
					text.AppendColorCodedSigned(F, MaxDecimalPlaces).Append(MilitaryDom.FrigateElement);
				}
				else
				{
					text.AppendColorCoded(B, MaxDecimalPlaces).Append(MilitaryDom.BomberElement).Append(" ");
					text.AppendColorCoded(I, MaxDecimalPlaces).Append(MilitaryDom.InterceptorElement).Append(" ");
					text.AppendColorCoded(F, MaxDecimalPlaces).Append(MilitaryDom.FrigateElement);
				}
			}	
		}
	}
}
