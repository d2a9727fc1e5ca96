/*
 * Base editor node contract: a name and a validity flag.
 */
namespace Telmetra.StarDynasties.Engine.Creator.Editor
{
    public interface IEditorNode
    {
        string Name { get; }

        bool IsValid { get; }
    }
}
