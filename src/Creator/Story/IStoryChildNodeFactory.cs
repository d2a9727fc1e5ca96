/*
 * Creates story nodes by blueprint name, by readable name, or as a default instance, and lists the
 * readable names available.
 */
using System.Collections.Generic;

namespace Telmetra.StarDynasties.Engine.Creator.Story
{
    internal interface IStoryChildNodeFactory
    {
        StoryNode CreateInstanceFromBlueprintName(string blueprintName);
        StoryNode CreateInstanceFromReadableName(string readableName);
        IList<string> ReadableNameList { get; }

        StoryNode CreateDefaultInstance();
    }
}
