namespace Telmetra.StarDynasties.Engine.Creator.Story.Config
{
    /// <summary>
    /// Element that can be placed in a ConfigBundle: name lists, installation blueprints, ignore creatable.
    /// </summary>
    interface IConfigBundleElement : IStoryNode
    {
    }
}
