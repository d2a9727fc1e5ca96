/*
 * Immutable width and height with component-wise arithmetic and layout helpers. HorizontalLayout
 * and VerticalLayout add sizes along one axis and take the largest along the other. The Remainder
 * helpers compute the space left in a base size after taking out a margin on both sides and each
 * size plus spacing. That result is never below zero, and the other axis stays as it was.
 */
using System;
using System.Linq;

namespace Telmetra.StarDynasties.Engine.UI
{
    public struct UISize
    {
        public readonly float Width;
        public readonly float Height;


        public static UISize operator +(UISize left, UISize right)
        {
            float x = left.Width + right.Width;
            float y = left.Height + right.Height;
            return new UISize(x, y);
        }
        public static UISize operator -(UISize left, UISize right)
        {
            float x = left.Width - right.Width;
            float y = left.Height - right.Height;
            return new UISize(x, y);
        }
        /// <summary>
        /// Component-wise, not an area: (2, 3) * (4, 5) gives (8, 15).
        /// </summary>
        public static UISize operator *(UISize left, UISize right)
        {
            float x = left.Width * right.Width;
            float y = left.Height * right.Height;
            return new UISize(x, y);
        }
        /// <summary>
        /// Subtracts the value from both dimensions: (100, 50) - 10 gives (90, 40).
        /// </summary>
        public static UISize operator -(UISize left, float value)
        {
            float x = left.Width - value;
            float y = left.Height - value;
            return new UISize(x, y);
        }

        /// <summary>
        /// Adds the margin on both sides of each axis: (100, 50) + (2, 20, 2, 2) gives (104, 72).
        /// </summary>
        public static UISize operator +(UISize innerSize, UIRectOffset margin)
        {
            float width = innerSize.Width + margin.Left + margin.Right;
            float height = innerSize.Height + margin.Top + margin.Bottom;
            return new UISize(width, height);
        }


        /// <summary>
        /// Width divided by height; a zero height gives infinity, or NaN when the width is also
        /// zero.
        /// </summary>
        public float Ratio { get { return this.Width / this.Height; } }


        public UISize(float width, float height)
        {
            this.Width = width;
            this.Height = height;
        }
        /// <summary>
        /// Same result as the + operator with a UIRectOffset.
        /// </summary>
        public UISize(UISize innerSize, UIRectOffset margin)
        {
            this.Width = innerSize.Width + margin.Left + margin.Right;
            this.Height = innerSize.Height + margin.Top + margin.Bottom;
        }
        public UISize(UISize innerSize, float widthMultiplier, float heightMultiplier)
        {
            this.Width = innerSize.Width * widthMultiplier;
            this.Height = innerSize.Height * heightMultiplier;
        }


        /// <summary>
        /// Widths add up and the height is the tallest: (30, 10) and (20, 40) give (50, 40). With
        /// no sizes it returns (0, 0).
        /// </summary>
        public static UISize HorizontalLayout(params UISize[] sizes)
        {
            float width = 0;
            float height = 0;
            for (int i = 0; i < sizes.Length; i++)
            {
                width += sizes[i].Width;
                height = Math.Max(height, sizes[i].Height);
            }
            return new UISize(width, height);
        }
        /// <summary>
        /// Heights add up and the width is the widest entry.
        /// </summary>
        public static UISize VerticalLayout(params UISize[] sizes)
        {
            float width = 0;
            float height = 0;
            for (int i = 0; i < sizes.Length; i++)
            {
                width = Math.Max(width, sizes[i].Width);
                height += sizes[i].Height;
            }
            return new UISize(width, height);
        }
        internal static UISize HorizontalRemainder(UISize baseSize, params UISize[] sizes)
        {
            return UISize.HorizontalRemainder(baseSize, 0f, 0f, sizes);
        }
        internal static UISize HorizontalRemainder(UISize baseSize, float spacing, params UISize[] sizes)
        {
            return UISize.HorizontalRemainder(baseSize, 0f, spacing, sizes);
        }
        /// <summary>
        /// Spacing is subtracted once per size, including the last. For base width 200, margin 5,
        /// spacing 4 and widths 50 and 30: 200 - 10 = 190, 190 - 54 = 136, 136 - 34 = 102.
        /// </summary>
        internal static UISize HorizontalRemainder(UISize baseSize, float margin, float spacing, params UISize[] sizes)
        {
            float width = baseSize.Width - margin * 2;
            for (int i = 0; i < sizes.Length; i++)
            {
                width -= sizes[i].Width + spacing;
            }
            // Clamps to zero when the sizes exceed the available width; the height is taken
            // unchanged from baseSize.
            width = Math.Max(0, width);
            return new UISize(width, baseSize.Height);
        }
        internal static UISize VerticalRemainder(UISize baseSize, params UISize[] sizes)
        {
            return UISize.VerticalRemainder(baseSize, 0f, 0f, sizes);
        }
        internal static UISize VerticalRemainder(UISize baseSize, float spacing, params UISize[] sizes)
        {
            return UISize.VerticalRemainder(baseSize, 0f, spacing, sizes);
        }
        /// <summary>
        /// Vertical counterpart: margin comes off top and bottom, each height plus spacing is
        /// subtracted, and the width is kept.
        /// </summary>
        internal static UISize VerticalRemainder(UISize baseSize, float margin, float spacing, params UISize[] sizes)
        {
            float height = baseSize.Height - margin * 2;
            for (int i = 0; i < sizes.Length; i++)
            {
                height -= sizes[i].Height + spacing;
            }
            height = Math.Max(0, height);
            return new UISize(baseSize.Width, height);
        }

        public override string ToString()
        {
            // Produces e.g. "(W:10, H:20)". float.ToString uses the current culture, so the
            // decimal separator can vary.
            return "(W:" + Width.ToString() + ", H:" + Height.ToString() + ")";
        }
    }
}
