/*
 * Editor node for one float, whose setter returns a string result.
 */
namespace Telmetra.StarDynasties.Engine.Creator.Editor
{
    public interface IEditorNumberPropertyNode : IEditorNode
    {
        float GetValue();
        string SetValue(float value);
    }
}
