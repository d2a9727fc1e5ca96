/*
 * Wraps values in short markup tags, one tag per method family: <v> for neutral values, <cv> for
 * color-coded ones, <av> and <iav> for the signed and inverse-signed variants, <nv> for negative
 * and <pv> for positive; AppendInColor writes an explicit color tag instead. Each method opens its
 * tag, appends an optional prefix, the value and an optional suffix, then closes the tag, and
 * returns the same LazyText for chaining. Numbers and strings land in the plain-text buffer, so a
 * tagged value of that kind merges with the surrounding plain text.
 */
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Text
{
    public static class LazyTextAppendFormattedExtensions
    {
        /// <summary>
        /// The tag body is written by color.AppendTo right after "&lt;", unlike the icon helpers,
        /// which write "color=" themselves. The arguments follow the chained Append rule, so none
        /// after the first null are written; the closing tag is appended separately.
        /// </summary>
        public static LazyText AppendInColor(this LazyText text, RGBColor color, object arg0, object arg1 = null,
            object arg2 = null, object arg3 = null, object arg4 = null, object arg5 = null, object arg6 = null,
            object arg7 = null, object arg8 = null)
        {
            text.Append("<");
            color.AppendTo(text);
            return text.Append(">").Append(arg0, arg1, arg2, arg3, arg4, arg5, arg6, arg7, arg8).Append("</color>");
        }

        /// <summary>
        /// The value goes through Append(object), so a rich value such as a LazyText or
        /// ITextElement keeps its elements between the tags.
        /// </summary>
        public static LazyText AppendNeutral(this LazyText text, object value)
        {
            return text.Append("<v>", value, "</v>");
        }

        public static LazyText AppendNeutral(this LazyText text, string value)
        {
            return text.Append("<v>", value, "</v>");
        }

        /// <summary>
        /// A null or empty prefix or suffix adds nothing, because the string Append skips it.
        /// Example: AppendNeutral("+", 5, "%") writes &lt;v&gt;+5%&lt;/v&gt;.
        /// </summary>
        public static LazyText AppendNeutral(this LazyText text, string prefix, int value, string suffix = null)
        {
            text.Append("<v>");
            text.Append(prefix);
            text.Append(value);
            text.Append(suffix);
            return text.Append("</v>");
        }

        public static LazyText AppendNeutral(this LazyText text, int value, string suffix = null)
        {
            return text.AppendNeutral(null, value, suffix);
        }

        /// <summary>
        /// maxDecimalPlaces defaults to 0 here rather than the 5 of LazyText.Append, so callers
        /// must pass a count to get the same precision as a plain Append.
        /// </summary>
        public static LazyText AppendNeutral(this LazyText text, string prefix, float value, int maxDecimalPlaces = 0,
            string suffix = null)
        {
            text.Append("<v>");
            text.Append(prefix);
            text.Append(value, maxDecimalPlaces);
            text.Append(suffix);
            return text.Append("</v>");
        }

        public static LazyText AppendNeutral(this LazyText text, float value, int maxDecimalPlaces = 0,
            string suffix = null)
        {
            return text.AppendNeutral(null, value, maxDecimalPlaces, suffix);
        }

        /// <summary>
        /// Follows the same open, value, suffix, close pattern as AppendNeutral, using the
        /// &lt;cv&gt; tag.
        /// </summary>
        public static LazyText AppendColorCoded(this LazyText text, int value, string suffix = null)
        {
            text.Append("<cv>");
            text.Append(value);
            text.Append(suffix);
            return text.Append("</cv>");
        }

        public static LazyText AppendColorCoded(this LazyText text, float value, int maxDecimalPlaces = 0,
            string suffix = null)
        {
            text.Append("<cv>");
            text.Append(value, maxDecimalPlaces);
            text.Append(suffix);
            return text.Append("</cv>");
        }

        /// <summary>
        /// The prefix goes through the two-argument chain, which stops at a null prefix; the tag is
        /// already written by then, so the result matches passing no prefix.
        /// </summary>
        public static LazyText AppendColorCoded(this LazyText text, string prefix, float value,
            int maxDecimalPlaces = 0, string suffix = null)
        {
            text.Append("<cv>", prefix);
            text.Append(value, maxDecimalPlaces);
            text.Append(suffix);
            return text.Append("</cv>");
        }

        /// <summary>
        /// padToSize is passed along with the decimal limit to LazyText's padded float Append.
        /// </summary>
        public static LazyText AppendColorCoded(this LazyText text, float value, int maxDecimalPlaces, int padToSize,
            string suffix = null)
        {
            text.Append("<cv>");
            text.Append(value, maxDecimalPlaces, padToSize);
            text.Append(suffix);
            return text.Append("</cv>");
        }

        public static LazyText AppendColorCoded(this LazyText text, string prefix, float value,
            int maxDecimalPlaces, int padToSize, string suffix = null)
        {
            text.Append("<cv>", prefix);
            text.Append(value, maxDecimalPlaces, padToSize);
            text.Append(suffix);
            return text.Append("</cv>");
        }

        /// <summary>
        /// Same pattern with the &lt;av&gt; tag; only the tag differs from the color-coded
        /// overloads.
        /// </summary>
        public static LazyText AppendColorCodedSigned(this LazyText text, int value, string suffix = null)
        {
            text.Append("<av>");
            text.Append(value);
            text.Append(suffix);
            return text.Append("</av>");
        }

        public static LazyText AppendColorCodedSigned(this LazyText text, float value, int maxDecimalPlaces = 0,
            string suffix = null)
        {
            text.Append("<av>");
            text.Append(value, maxDecimalPlaces);
            text.Append(suffix);
            return text.Append("</av>");
        }

        public static LazyText AppendColorCodedSigned(this LazyText text, float value, int maxDecimalPlaces,
            int padToSize, string suffix = null)
        {
            text.Append("<av>");
            text.Append(value, maxDecimalPlaces, padToSize);
            text.Append(suffix);
            return text.Append("</av>");
        }

        /// <summary>
        /// Same pattern with the &lt;iav&gt; tag.
        /// </summary>
        public static LazyText AppendInverseColorCodedSigned(this LazyText text, int value, string suffix = null)
        {
            text.Append("<iav>");
            text.Append(value);
            text.Append(suffix);
            return text.Append("</iav>");
        }

        public static LazyText AppendInverseColorCodedSigned(this LazyText text, float value, int maxDecimalPlaces = 0,
            string suffix = null)
        {
            text.Append("<iav>");
            text.Append(value, maxDecimalPlaces);
            text.Append(suffix);
            return text.Append("</iav>");
        }

        public static LazyText AppendInverseColorCodedSigned(this LazyText text, float value, int maxDecimalPlaces,
            int padToSize, string suffix = null)
        {
            text.Append("<iav>");
            text.Append(value, maxDecimalPlaces, padToSize);
            text.Append(suffix);
            return text.Append("</iav>");
        }

        /// <summary>
        /// The string overloads write the tag, the value and the closing tag through one chained
        /// Append.
        /// </summary>
        public static LazyText AppendNegative(this LazyText text, string value)
        {
            return text.Append("<nv>", value, "</nv>");
        }

        /// <summary>
        /// Example: AppendNegative(3, " ships") writes &lt;nv&gt;3 ships&lt;/nv&gt;.
        /// </summary>
        public static LazyText AppendNegative(this LazyText text, int value, string suffix = null)
        {
            text.Append("<nv>");
            text.Append(value);
            text.Append(suffix);
            return text.Append("</nv>");
        }

        public static LazyText AppendNegative(this LazyText text, float value, int maxDecimalPlaces = 0,
            string suffix = null)
        {
            text.Append("<nv>");
            text.Append(value, maxDecimalPlaces);
            text.Append(suffix);
            return text.Append("</nv>");
        }

        public static LazyText AppendNegative(this LazyText text, string prefix, float value,
            int maxDecimalPlaces = 0, string suffix = null)
        {
            text.Append("<nv>", prefix);
            text.Append(value, maxDecimalPlaces);
            text.Append(suffix);
            return text.Append("</nv>");
        }

        /// <summary>
        /// The positive overloads mirror the negative ones, using the &lt;pv&gt; tag.
        /// </summary>
        public static LazyText AppendPositive(this LazyText text, string value)
        {
            return text.Append("<pv>", value, "</pv>");
        }

        public static LazyText AppendPositive(this LazyText text, int value, string suffix = null)
        {
            text.Append("<pv>");
            text.Append(value);
            text.Append(suffix);
            return text.Append("</pv>");
        }

        /// <summary>
        /// Example: AppendPositive("+", 2) writes &lt;pv&gt;+2&lt;/pv&gt;.
        /// </summary>
        public static LazyText AppendPositive(this LazyText text, string prefix, int value, string suffix = null)
        {
            text.Append("<pv>", prefix);
            text.Append(value);
            text.Append(suffix);
            return text.Append("</pv>");
        }

        public static LazyText AppendPositive(this LazyText text, float value, int maxDecimalPlaces = 0,
            string suffix = null)
        {
            text.Append("<pv>");
            text.Append(value, maxDecimalPlaces);
            text.Append(suffix);
            return text.Append("</pv>");
        }

        public static LazyText AppendPositive(this LazyText text, string prefix, float value, int maxDecimalPlaces = 0,
            string suffix = null)
        {
            text.Append("<pv>", prefix);
            text.Append(value, maxDecimalPlaces);
            text.Append(suffix);
            return text.Append("</pv>");
        }
    }
}
