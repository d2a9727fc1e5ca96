/*
 * Produces rich-text markup that shows a named sprite tinted with a color, optionally wrapped in a
 * vertical offset tag and a percentage size tag. The string overloads build and return a new
 * string. The TextBuilder overloads write the same markup into an existing builder and return it
 * for chaining. The IImage and color-less overloads only fill in the ID and the color (the icon's
 * own color, or white) and forward to the full version.
 */
using System;
using System.Globalization;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Text
{
    public static class IImageHelper
    {
        /// <summary>
        /// Tags open as voffset, size, color and close in reverse order so that they nest, and each
        /// wrapper is left out while at its default. Example: vOffset 0.5 and size 1.5 give
        /// &lt;voffset=0.5em&gt;&lt;size=150%&gt;&lt;color=…&gt;&lt;sprite name="id"
        /// tint=1&gt;&lt;/color&gt;&lt;/size&gt;&lt;/voffset&gt;. Invariant culture keeps the
        /// decimal point a dot on any locale.
        /// </summary>
        public static string AppendIcon(string id, RGBColor color, float size = 1f, float vOffset = 0f)
        {
            var output = String.Empty;

            if (vOffset != 0f) {
                output = $"<voffset={vOffset.ToString(CultureInfo.InvariantCulture)}em>";
            }

            if (size != 1f) {
                output += $"<size={(size*100f).ToString(CultureInfo.InvariantCulture)}%>";
            }

            output += $"<color={color.ToString()}><sprite name=\"{id}\" tint=1></color>";

            if (size != 1f) {
                output += $"</size>";
            }
            if (vOffset != 0f) {
                output += $"</voffset>";
            }

            return output;
        }

        public static string AppendIcon(this IImage icon, float size = 1f, float vOffset = 0f)
        {
            return AppendIcon(icon.ID, icon.Color, size, vOffset);
        }

        public static string AppendIcon(string id, float size = 1f, float vOffset = 0f)
        {
            return AppendIcon(id, RGBColors.White, size, vOffset);
        }

        /// <summary>
        /// Writes the same markup as the string version, appended piece by piece so no intermediate
        /// strings are built; the color text comes from color.AppendTo rather than ToString.
        /// </summary>
        public static TextBuilder AppendIcon(this TextBuilder text, string id, RGBColor color, float size = 1f, float vOffset = 0f)
        {
            if (vOffset != 0f) {
                text.Append("<voffset=").Append(vOffset, 5).Append("em>");
            }

            if (size != 1f) {
                text.Append("<size=");
                text.Append(size * 100f, 5);
                text.Append("%>");
            }

            text.Append("<color=");
            color.AppendTo(text);
            text.Append("><sprite name=\"");
            text.Append(id);
            text.Append("\" tint=1></color>");

            if (size != 1f) {
                text.Append("</size>");
            }
            if (vOffset != 0f) {
                text.Append("</voffset>");
            }

            return text;
        }

        public static TextBuilder AppendIcon(this TextBuilder text, IImage icon, float size = 1f, float vOffset = 0f)
        {
            return text.AppendIcon(icon.ID, icon.Color, size, vOffset);
        }

        public static TextBuilder AppendIcon(this TextBuilder text, string id, float size = 1f, float vOffset = 0f)
        {
            return text.AppendIcon(id, RGBColors.White, size, vOffset);
        }
    }
}
