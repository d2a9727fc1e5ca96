/*
 * Describes an image by a string identifier and an RGB color.
 */
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Text
{
  public interface IImage
  {
    string ID { get; }
    RGBColor Color { get; }
  }
}
