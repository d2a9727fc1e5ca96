/*
 * Immutable pair of float coordinates for UI positions and offsets.
 */
namespace Telmetra.StarDynasties.Engine.UI
{
    public struct UIPoint
    {
        public readonly float X;
        public readonly float Y;

        public UIPoint(float x, float y)
        {
            this.X = x;
            this.Y = y;
        }
    }
}
