/*
 * Story effect that runs against an event update and a decision, can be reset and described by
 * script, and carries an ordering value: Earlier, Normal, Later or Final.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Context;

namespace Telmetra.StarDynasties.Engine.Creator.Story.Effects
{
    [FilterSuffixInReadableNames("NodeEffect;Effect")]
    interface IStoryNodeEffect : IStoryNode
    {
        void Do(EventUpdate update, Decision decision);
        string GetDescriptionScript();

        void Reset();

        StoryNodeEffectOrdering Ordering { get; }
    }

    enum StoryNodeEffectOrdering
    {
        Earlier,
        Normal,
        Later,
        Final
    }
}
