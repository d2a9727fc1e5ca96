/*
 * Controls a text label: it sets LazyText, margins on all four sides and a color, and reports the
 * height of its text as a float.
 */
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.UI.Interfaces
{
  public interface ILabelController : IControlController
  {
    /// <summary>
    /// Write-only property: it can be set but not read back through this interface.
    /// </summary>
    bool IsUsingTruncatedLinksFix { set; }

    void SetText(LazyText text);
    void SetMargin(float left, float top, float right, float bottom);
    void SetColor(RGBColor color);

    float GetTextHeight();
  }
}
