/*
 * Optional help text that an editor node can expose.
 */
namespace Telmetra.StarDynasties.Engine.Creator.Editor
{
    public interface IEditorHasHelpInfo
    {
        string HelpInfo { get; }
    }
}
