/*
 * Editor node that holds an image name, read and written as a string.
 */
namespace Telmetra.StarDynasties.Engine.Creator.Editor
{
    public interface IEditorImageNode : IEditorNode
    {
        string GetValue();
        void SetValue(string imageName);
    }
}
