/*
 * UI bar control that shows a float value, colored either by one color or by separate positive,
 * neutral and negative colors.
 */
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.UI.Interfaces
{
    public interface IHorizontalBarController : IControlController
    {
        void Set(float value);
        void SetColors(RGBColor positive, RGBColor neutral, RGBColor negative);
        void SetColor(RGBColor color);
    }
}
