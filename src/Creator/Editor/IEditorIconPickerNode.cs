/*
 * Editor node that selects an icon by name together with an RGB color, each read and set
 * separately.
 */
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Creator.Editor
{
    public interface IEditorIconPickerNode : IEditorNode
    {
        string GetIconName();
        void SetIconName(string name);

        RGBColor GetColor();
        void SetColor(RGBColor color);
    }
}
