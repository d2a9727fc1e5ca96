/*
 * Editor node that holds an audio name, read and written as a string.
 */
namespace Telmetra.StarDynasties.Engine.Creator.Editor
{
    public interface IEditorAudioNode : IEditorNode
    {
        string GetValue();
        void SetValue(string audioName);
    }
}
