/*
 * Editor node for a string value, with a display size chosen from four StringPropertySize steps.
 * SetValue returns a string result.
 */
namespace Telmetra.StarDynasties.Engine.Creator.Editor
{
    public interface IEditorStringPropertyNode : IEditorNode
    {
        StringPropertySize Size { get; }

        string GetValue();
        string SetValue(string value);
    }

    public enum StringPropertySize
    {
        Tiny,
        Small,
        Medium,
        Large
    }
}
