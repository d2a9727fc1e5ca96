using System;
using Telmetra.StarDynasties.Engine.Persistence;

namespace Telmetra.StarDynasties.Engine.Utility
{
    public static class RGBColors
	{
		public static RGBColor Transparent = new RGBColor(0, 0, 0, 0);
		public static RGBColor White = new RGBColor(255, 255, 255);
		public static RGBColor Silver = RGBColor.FromHex("#C0C0C0");
		/// <summary>
		/// Float arguments are taken as 0..1 and stored as given, so 0.5f is exactly 0.5 and prints
		/// as 7F, because 127.5 truncates to 127.
		/// </summary>
		public static RGBColor Gray = new RGBColor(0.5f, 0.5f, 0.5f);
		public static RGBColor Black = new RGBColor(0, 0, 0);
		public static RGBColor Red = new RGBColor(255, 0, 0);
		public static RGBColor Maroon = new RGBColor(0.5f, 0f, 0f);
		public static RGBColor Yellow = new RGBColor(255, 255, 0);
		public static RGBColor Olive = new RGBColor(0.5f, 0.5f, 0f);
		public static RGBColor Lime = new RGBColor(0, 255, 0);
		public static RGBColor Green = new RGBColor(0f, 0.5f, 0f);
		public static RGBColor Aqua = new RGBColor(0, 255, 255);
		public static RGBColor Teal = new RGBColor(0f, 0.5f, 0.5f);
		public static RGBColor Blue = new RGBColor(0, 0, 255);
		public static RGBColor Fuchsia = new RGBColor(255, 0, 255);
		public static RGBColor Purple = new RGBColor(0.5f, 0f, 0.5f);
		public static RGBColor Orange = new RGBColor(1f, 0.5f, 0f);
		public static RGBColor Gold = RGBColor.FromHex("#FFD700");
		public static RGBColor SaddleBrown = RGBColor.FromHex("#8B4513");
		public static RGBColor LightRed = new RGBColor(1f, 0.5f, 0.5f);
		public static RGBColor LightGreen = new RGBColor(0.5f, 1f, 0.5f);
	}

	/// <summary>
	/// Represents an RGB color.
	/// </summary>
	/// <remarks>
	/// Immutable value type.
	/// </remarks>
	public struct RGBColor : IPersistable
	{
		#region Constants
		/// <summary>
		/// Max allowed error between to color elements (between 0 and 1).
		/// </summary>
		const float MaxError = (1f / 255f);
		#endregion

		#region Static public methods
		#region FromHex
		/// <summary>
		/// Creates a RGBColor from a string representing a hexadecimal color (ie "#RRGGBBAA" or
		/// "RRGGBBAA").
		/// </summary>
		/// <param name="colInHex">String to convert from</param>
		/// <returns>New created RGBColor</returns>
		public static RGBColor FromHex(string colInHex)
		{
			// Alpha defaults to 255, so a six-digit string gives an opaque colour. Characters for
			// which FromHex gives -1, such as '#', are skipped. Digits fill the channels in pairs,
			// high nibble first. Channels that get no digits stay 0. A null string throws.
			// Example: "C0" gives 12*16 + 0 = 192.
			int red = 0, grn = 0, blu = 0, alp = 255;
			int spot = 0;
			for (int i = 0; i < colInHex.Length; ++i)
			{
				int digit = colInHex[i].FromHex();
				if (digit != -1)
				{
					switch (spot)
					{
						case 0:
							red = digit * 16;
							break;
						case 1:
							red += digit;
							break;
						case 2:
							grn = digit * 16;
							break;
						case 3:
							grn += digit;
							break;
						case 4:
							blu = digit * 16;
							break;
						case 5:
							blu += digit;
							break;
						case 6:
							alp = digit * 16;
							break;
						case 7:
							alp += digit;
							break;
					}
					// Anything after the eighth hex digit is ignored.
					if (++spot > 7)
						break;
				}
			}

			return new RGBColor(red, grn, blu, alp);
		}
		#endregion
		#region FromHSV
		/// <summary>
		/// Takes hue, saturation and value in 0..1 and returns an opaque colour. Example: hue 0.25,
		/// s 0.5, v 0.8 gives hueMod 1.5, sector 1 and fraction 0.5. Then p = 0.4 and q = 0.6, so
		/// the result is (0.6, 0.8, 0.4).
		/// </summary>
		public static RGBColor FromHSV(float hue, float saturation, float value)
		{
			// Clamp input values to [0,1]range
			hue = ExtraMath.Repeat(hue, 1.0f);
			saturation = Math.Max(0, Math.Min(1, saturation));
			value = Math.Max(0, Math.Min(1, value));
			// Hue is kept inside [0.001, 0.999] so that hueMod stays below 6 and the sector index
			// stays in 0..5.
			if (hue > 0.999f) hue = 0.999f;
			if (hue < 0.001f) hue = 0.001f;

			if (saturation > 0.999f) saturation = 0.999f;
			// This returns before value is clamped, so a value of 0 still yields pure black.
			if (saturation < 0.001f) return new RGBColor(value, value, value);  // Not only does it save computation, but this will omit "NaN"s (black) in color

			// The brightest result is 0.999, which renders as FE rather than FF.
			if (value > 0.999f) value = 0.999f;
			if (value < 0.001f) value = 0.001f;

			float hueMod = hue * 6;
			if (hueMod == 6)  // Handling hue = 360
				hueMod = 0;

			// The integer part picks one of six hue sectors, and hueMod - i is the position within
			// that sector.
			int i = (int)hueMod;  // Cast to int
			float p = value * (1 - saturation);
			float q = value * (1 - saturation * (hueMod - i));
			float t = value * (1 - saturation * (1 - (hueMod - i)));

			switch (i)
			{
				case (0):
					return new RGBColor(value, t, p);
				case (1):
					return new RGBColor(q, value, p);
				case (2):
					return new RGBColor(p, value, t);
				case (3):
					return new RGBColor(p, q, value);
				case (4):
					return new RGBColor(t, p, value);
				case (5):
				default:
					return new RGBColor(value, p, q);
			}
		}
		#endregion
		#region Lerp
		/// <summary>
		/// Linearly interpolate between colorOne and colorTwo in RGBA space
		/// </summary>
		/// <param name="src">Source color (t = 0)</param>
		/// <param name="dst">Destination color (t = 1)</param>
		/// <param name="t">Value to interpolate between (clamped to [0,1])</param>
		/// <returns>Linearly interpolated color</returns>
		public static RGBColor Lerp(RGBColor src, RGBColor dst, float t)
		{
			// Clamping t means the result never leaves the segment between the two colours.
			t = Math.Max(0, Math.Min(1, t));

			float red = ExtraMath.Lerp(src.Red, dst.Red, t);
			float grn = ExtraMath.Lerp(src.Green, dst.Green, t);
			float blu = ExtraMath.Lerp(src.Blue, dst.Blue, t);
			float alp = ExtraMath.Lerp(src.Alpha, dst.Alpha, t);

			return new RGBColor(red, grn, blu, alp);
		}
		#endregion
		#region Average
		/// <summary>
		/// Computes the average value from a list of RGBColors
		/// </summary>
		/// <param name="colorList">Array of colors to blend together</param>
		/// <returns>Average color</returns>
		public static RGBColor Average(params RGBColor[] colorList)
		{
			float totalRed = 0;
			float totalGrn = 0;
			float totalBlu = 0;
			float totalAlp = 0;

			foreach (RGBColor col in colorList)
			{
				totalRed += col.Red;
				totalGrn += col.Green;
				totalBlu += col.Blue;
				totalAlp += col.Alpha;
			}

			// This is a plain unweighted mean of each channel, alpha included.
			totalRed /= colorList.Length;
			totalGrn /= colorList.Length;
			totalBlu /= colorList.Length;
			totalAlp /= colorList.Length;

			return new RGBColor(totalRed, totalGrn, totalBlu, totalAlp);
		}
		#endregion
		#region AreClose
		/// <summary>
		/// Unlike ==, this accepts differences smaller than one 8-bit step (1/255) in every
		/// channel, alpha included.
		/// </summary>
		public static bool AreClose(RGBColor c1, RGBColor c2)
		{
			return (Math.Abs(c1.Red - c2.Red) < MaxError &&
				Math.Abs(c1.Green - c2.Green) < MaxError &&
				Math.Abs(c1.Blue - c2.Blue) < MaxError &&
				Math.Abs(c1.Alpha - c2.Alpha) < MaxError);
		}
		#endregion
		#endregion

		#region Static public operators
		#region == and !=
		/// <summary>
		/// Checks two RGBColors for equivalence (exact bitwise equivalence)
		/// </summary>
		/// <param name="c1">Left operand</param>
		/// <param name="c2">Right operand</param>
		/// <returns>True if the RGBColors are bitwise equivalent</returns>
		public static bool operator ==(RGBColor c1, RGBColor c2)
		{
			// Floats are compared exactly. Int 128 becomes 0.50196, so it is not equal to 0.5f.
			return (c1.Red == c2.Red && c1.Green == c2.Green && c1.Blue == c2.Blue && c1.Alpha == c2.Alpha);
		}
		/// <summary>
		/// Checks two RGBColors for inequivalence
		/// </summary>
		/// <param name="c1">Left operand</param>
		/// <param name="c2">Right operand</param>
		/// <returns>True if the RGBColors are not bitwise equivalent</returns>
		public static bool operator !=(RGBColor c1, RGBColor c2)
		{
			return !(c1 == c2);
		}
		#endregion
		#region * (scales RGB, not Alpha)
		/// <summary>
		/// Scales the color, ignoring transparency (ie Color * 0.5f gives a darker color that is just as transparent)
		/// </summary>
		/// <param name="color">Base color</param>
		/// <param name="value">Scale multiple</param>
		/// <returns>Color with RGB info scaled, but not Alpha</returns>
		public static RGBColor operator *(RGBColor color, float value)
		{
			// The constructor re-clamps each channel, so scaling by 2 saturates at 1 and negative
			// factors give 0.
			return new RGBColor(color.Red * value, color.Green * value, color.Blue * value, color.Alpha);
		}
		#endregion
		#region +
		/// <summary>
		/// Offsets the color, ignoring transparency (ie Color + 0.5f gives a lighter color that is just as transparent)
		/// </summary>
		/// <param name="color">Base color</param>
		/// <param name="value">Will be added to each RGB value</param>
		/// <returns>Color with RGB info offset, but not Alpha</returns>
		public static RGBColor operator +(RGBColor color, float value)
		{
			// Offsets are clamped by the constructor too. Channels saturate at 1 and floor at 0.
			return new RGBColor(color.Red + value, color.Green + value, color.Blue + value, color.Alpha);
		}
		#endregion
		#endregion

		#region Properties
		#region Red, Green, Blue, and Alpha
		/// <summary>
		/// The attribute applies to all four fields. They are readonly, so a colour is fixed once
		/// built.
		/// </summary>
		[PersistableField]
		public readonly float Red, Green, Blue, Alpha;
		#endregion
		#endregion

		#region Constructors
		/// <summary>
		/// Every channel is clamped into [0,1]. Out-of-range input saturates instead of throwing.
		/// </summary>
		public RGBColor(float red, float green, float blue, float alpha = 1.0f)
		{
			// Clamp values
			Red = Math.Max(0, Math.Min(1, red));
			Green = Math.Max(0, Math.Min(1, green));
			Blue = Math.Max(0, Math.Min(1, blue));
			Alpha = Math.Max(0, Math.Min(1, alpha));
		}
		/// <summary>
		/// Components are on a 0..255 scale and are clamped after division. For example, 300
		/// becomes 1.18, which is stored as 1.
		/// </summary>
		public RGBColor(int red, int green, int blue, int alpha = 255)
			: this(red / 255f, green / 255f, blue / 255f, alpha / 255f)
		{ }
		/// <summary>
		/// Creates a duplicate RGBColor, but with the specified alpha
		/// </summary>
		/// <param name="baseColor">Base color. RGB will be copied to the new color</param>
		/// <param name="alpha">Alpha of new color</param>
		public RGBColor(RGBColor baseColor, float alpha = 1.0f)
			: this(baseColor.Red, baseColor.Green, baseColor.Blue, alpha)
		{ }
		/// <summary>
		/// Alpha is on a 0..255 scale; 128 gives about 0.502.
		/// </summary>
		public RGBColor(RGBColor baseColor, int alpha = 255)
			: this(baseColor.Red, baseColor.Green, baseColor.Blue, alpha / 255.0f)
		{ }
		#endregion

		#region Methods
		#region ToString
		/// <summary>
		/// Gives "#RRGGBB" with alpha left out. The byte casts truncate rather than round.
		/// </summary>
		public override string ToString()
		{
			// Hex
			string colString = string.Format("#{0:X2}{1:X2}{2:X2}", (byte)(Red * 255), (byte)(Green * 255), (byte)(Blue * 255));

			return colString;
		}
		#endregion

		#region Equals
		public override bool Equals(object obj)
		{
			if (obj == null || !(obj is RGBColor))
				return false;

			return (this == (RGBColor)obj);
		}
		#endregion

		#region GetHashCode
		public override int GetHashCode()
		{
			// This hashes the same four fields that == compares, so equal colours always hash
			// equally.
			int hash = 17;
			hash = hash * 23 + Red.GetHashCode();
			hash = hash * 23 + Green.GetHashCode();
			hash = hash * 23 + Blue.GetHashCode();
			hash = hash * 23 + Alpha.GetHashCode();
			return hash;
		}
		#endregion

		#region ToHex
		public string ToHex()
		{
			// This has the same digits as ToString but no '#'. FromHex reads either form.
			return string.Format("{0:X2}{1:X2}{2:X2}", (byte)(Red * 255), (byte)(Green * 255), (byte)(Blue * 255));
		}
		#endregion

		#region ToHSV
		/// <summary>
		/// Hue is returned in [0,1) and sat in [0,1], but val stays on the 0..255 scale. Example:
		/// (1, 0.5, 0) gives hue 30/360 = 0.083, sat 1 and val 255.
		/// </summary>
		public void ToHSV(out float hue, out float sat, out float val)
		{
			// We scale by 255, since algorithm takes [0,255] rgb space values
			float red = Red * 255;
			float green = Green * 255;
			float blue = Blue * 255;

			hue = 0;
			float min, max, delta;

			min = Math.Min(Math.Min(red, green), blue);
			val = max = Math.Max(Math.Max(red, green), blue);
			delta = max - min;

			// For black, max is 0 and dividing would give NaN, so saturation is set to 0.
			if (max == 0)
				sat = 0;
			else
				sat = delta / max;

			// Grey has no hue. This branch also skips the division by delta, which is 0 here.
			if (sat == 0)
				hue = 0;
			else
			{
				if (red == max)
					hue = (green - blue) / delta;
				else if (green == max)
					hue = 2 + (blue - red) / delta;
				else if (blue == max)
					hue = 4 + (red - green) / delta;

				hue *= 60;
				// The raw hue is negative when red is the maximum and blue exceeds green, so it is
				// wrapped into [0,360).
				if (hue < 0)
					hue += 360;
			}

			hue /= 360f;
		}
		#endregion

		#region AppendTo(Memory Text)
		/// <summary>
		/// Appends the color as "#RRGGBBAA" hex text.
		/// </summary>
		public void AppendTo(Memory.TextBuilder text)
		{
			text.Append("#");
			// Unlike ToString, this includes alpha. Each channel is truncated to an int from 0 to
			// 255.
			AppendTo(text, (int)(Red * 255));
			AppendTo(text, (int)(Green * 255));
			AppendTo(text, (int)(Blue * 255));
			AppendTo(text, (int)(Alpha * 255));
		}
		/// <summary>
		/// Appends a value as two hex digits
		/// <para>value (int) - (should be in [0, 255] - bad things will happen if not)</para>
		/// </summary>
		void AppendTo(Memory.TextBuilder text, int value)
		{
			int digit;
			digit = value >> 4;  // [0, 15]
			// This maps a digit to its hex character without branching. For digits below 10,
			// (digit-10)>>31 is -1, so the mask adds -7 and gives 48+digit ('0'..'9'). For 10..15
			// the mask is 0, so 12 gives 67 ('C').
			text.Append((char)(55 + digit + (((digit - 10) >> 31) & -7)));

			digit = value & 0x0F;  // [0, 15]
			text.Append((char)(55 + digit + (((digit - 10) >> 31) & -7)));
		}
		#endregion
		#region AppendTo(Regular Text)
		/// <summary>
		/// Appends the color as "#RRGGBBAA" hex text.
		/// </summary>
		public void AppendTo(Text.LazyText text)
		{
			text.Append("#");
			AppendTo(text, (int)(Red * 255));
			AppendTo(text, (int)(Green * 255));
			AppendTo(text, (int)(Blue * 255));
			AppendTo(text, (int)(Alpha * 255));
		}
		/// <summary>
		/// This is the same conversion as the TextBuilder overload.
		/// </summary>
		void AppendTo(Text.LazyText text, int value)
		{
			int digit;
			digit = value >> 4;  // [0, 15]
			text.Append((char)(55 + digit + (((digit - 10) >> 31) & -7)));

			digit = value & 0x0F;  // [0, 15]
			text.Append((char)(55 + digit + (((digit - 10) >> 31) & -7)));
		}
		#endregion
		#endregion
	}
}
