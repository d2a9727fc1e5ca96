/*
 * Immutable rectangle given by an origin and a size. The extra constructors take the origin and
 * size from UIPoint and UISize, with (0, 0) as the origin when only a size is given.
 */
namespace Telmetra.StarDynasties.Engine.UI
{
    public struct UIRect
    {
        public readonly float X;
        public readonly float Y;
        public readonly float Width;
        public readonly float Height;

        public UIRect(float x, float y, float width, float height)
        {
            this.X = x;
            this.Y = y;
            this.Width = width;
            this.Height = height;
        }

        public UIRect(UISize size)
            : this(0, 0, size.Width, size.Height)
        { }
        public UIRect(UIPoint point, UISize size)
            : this(point.X, point.Y, size.Width, size.Height)
        { }
        public UIRect(float x, float y, UISize size)
            : this(x, y, size.Width, size.Height)
        { }

        public float Left { get { return this.X; } }
        public float Right { get { return this.X + this.Width; } }
        /// <summary>
        /// Top is Y + Height and Bottom is Y, so Y grows upward. For (10, 5, 20, 30), Bottom is 5,
        /// Top is 35 and Right is 30.
        /// </summary>
        public float Top { get { return this.Y + this.Height; } }
        public float Bottom { get { return this.Y; } }
    }
}
