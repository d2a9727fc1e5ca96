/*
 * Immutable insets for the four sides of a rectangle, stored left, top, right, bottom.
 */
namespace Telmetra.StarDynasties.Engine.UI
{
    public struct UIRectOffset
    {
        public readonly float Left;
        public readonly float Top;
        public readonly float Right;
        public readonly float Bottom;

        public UIRectOffset(float left, float top, float right, float bottom)
        {
            this.Left = left;
            this.Top = top;
            this.Right = right;
            this.Bottom = bottom;
        }
        /// <summary>
        /// One value for all four sides, e.g. 2 gives (2, 2, 2, 2).
        /// </summary>
        public UIRectOffset(float offset)
            : this(offset, offset, offset, offset)
        { }
    }
}
