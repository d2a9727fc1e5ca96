using System;
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Utility;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Simulation.States;

namespace Telmetra.StarDynasties.Engine.Simulation.Flags
{
    internal partial interface IEntityFlag : IEntityState
    {
        /// <summary>
        /// Gets the object that is used to verify this flag.
        /// </summary>
        /// <returns>Returns the context object that this flag was setup with, or null if none.</returns>
        object ContextObject { get; }
        /// <summary>
        /// When true, the tracker removes the flag at the next pre-turn pass.
        /// </summary>
        bool IsFinished { get; }
        LazyText SubText { get; }
        string Name { get; }
        bool IsVisible { get; }
        /// <summary>
        /// Effects are notified through Added and Removed as the flag is added to or removed from
        /// an entity.
        /// </summary>
        IList<IFlagEffect> FlagEffectList { get; }
        bool IsImportant { get; }
        /// <summary>
        /// Group number taken from the flag's config; 2000 when none is given.
        /// </summary>
        int Group { get; }
        string Text { get; }
        IImage Image { get; }
    }
}
