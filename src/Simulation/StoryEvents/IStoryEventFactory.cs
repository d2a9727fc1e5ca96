/*
 * A story event factory exposes its debug actions as a pure, non-null sequence of non-null items.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using Telmetra.StarDynasties.Engine.Diagnostics;

namespace Telmetra.StarDynasties.Engine.Simulation.StoryEvents
{
    internal interface IStoryEventFactory
    {
        [Pure, UsedImplicitly, NotNull, ItemNotNull]
        IEnumerable<DebugAction> GetDebugActions();
    }
}
