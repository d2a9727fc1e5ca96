/*
 * Writes sprite icon markup into a LazyText in the same form IImageHelper produces. The IImage
 * overload and the white overload forward to the color version.
 */
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Text
{
    public static class LazyTextAppendIconExtensions
    {
        public static LazyText AppendIcon(this LazyText text, IImage icon, float size = 1f, float vOffset = 0f)
        {
            return text.AppendIcon(icon.ID, icon.Color, size, vOffset);
        }

        /// <summary>
        /// Every piece is a plain append, so the whole icon merges into the pending text buffer
        /// rather than becoming a separate element. The wrapper tags close in the reverse of their
        /// opening order.
        /// </summary>
        public static LazyText AppendIcon(this LazyText text, string id, RGBColor color, float size = 1f, float vOffset = 0f)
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

        public static LazyText AppendIcon(this LazyText text, string id, float size = 1f, float vOffset = 0f)
        {
            return text.AppendIcon(id, RGBColors.White, size, vOffset);
        }
    }
}
