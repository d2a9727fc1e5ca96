/*
 * Names nine text alignments: left, center and right, each also in a top and a bottom variant.
 */
namespace Telmetra.StarDynasties.Engine.UI
{
  public enum TextAdjustment
  {
    Left,
    Center,
    Right,
    TopLeft,
    TopCenter,
    TopRight,
    BottomLeft,
    BottomCenter,
    BottomRight,
  }
}
