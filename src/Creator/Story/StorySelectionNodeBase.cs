/*
 * Abstract base for dropdown nodes: it saves values as attributes and requires subclasses to
 * supply the dropdown state and to accept an index chosen in the editor.
 */
namespace Telmetra.StarDynasties.Engine.Creator.Story
{
    using Telmetra.StarDynasties.Engine.Creator.Editor;

    internal abstract class StorySelectionNodeBase : StoryNode, IEditorDropdownPropertyNode
    {
        public StorySelectionNodeBase(string name = null, string helpInfo = null)
            : base(name, helpInfo)
        {
            Serialization.Mode = SerializationMode.Attribute;
        }

        public abstract DropdownState GetState();
        public abstract void SetSelectedIndex(int index);
    }
}
