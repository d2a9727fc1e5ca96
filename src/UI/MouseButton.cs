/*
 * Names the three mouse buttons: left, right and middle.
 */
namespace Telmetra.StarDynasties.Engine.UI
{
  public enum MouseButton
  {
    Left,
    Right,
    Middle
  }
}
