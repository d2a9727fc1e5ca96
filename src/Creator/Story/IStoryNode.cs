namespace Telmetra.StarDynasties.Engine.Creator.Story
{
    /// <summary>
    /// A node of the editable story tree. Every implementer is a StoryNode; story nodes are created
    /// and serialised by type name.
    /// </summary>
    interface IStoryNode
    {
    }
}
