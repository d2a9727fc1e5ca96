using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.UI.Interfaces
{
  /// <summary>
  /// Controls an image control whose image, color and ImageType are each set through a separate
  /// call.
  /// </summary>
  public interface IImageController : IControlController
  {
    void SetImage(IImage image);
    void SetColor(RGBColor color);
    void SetImageType(ImageType type);
  }
}
