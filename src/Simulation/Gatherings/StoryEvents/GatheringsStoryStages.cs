/*
 * The seven stages of a gathering story in declared order, from Preparation through the feast to
 * Overnight; ordinals run 0 to 6.
 */
using System.Reflection;
using JetBrains.Annotations;

namespace Telmetra.StarDynasties.Engine.Simulation.Gatherings.StoryEvents
{
    [Obfuscation(Exclude = true)]
    internal enum GatheringsStoryStages
    {
        [UsedImplicitly] Preparation,
        [UsedImplicitly] Welcome,
        [UsedImplicitly] Celebration,
        [UsedImplicitly] PreFeast,
        [UsedImplicitly] DuringFeast,
        [UsedImplicitly] PostFeast,
        [UsedImplicitly] Overnight
    }
}
