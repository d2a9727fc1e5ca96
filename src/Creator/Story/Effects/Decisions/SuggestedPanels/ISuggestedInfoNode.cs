/*
 * Lets a story node supply its SuggestedInfo; the annotations promise a non-null result with
 * non-null items.
 */
using JetBrains.Annotations;

namespace Telmetra.StarDynasties.Engine.Creator.Story.Effects.Decisions.SuggestedPanels
{
    internal interface ISuggestedInfoNode : IStoryNode
    {
        [NotNull, ItemNotNull]
        SuggestedInfo GetSuggestedInfo();
    }
}
