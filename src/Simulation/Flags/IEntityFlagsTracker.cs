/*
 * Keeps an entity's flags by name: flags are added, looked up, removed and tested by name, and the
 * whole list can be read.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using Telmetra.StarDynasties.Engine.Persistence;

namespace Telmetra.StarDynasties.Engine.Simulation.Flags
{
    internal interface IEntityFlagsTracker
    {
        void AddFlag([NotNull] string name, [NotNull] IEntityFlag flag);

        /// <summary>
        /// Can return null when no flag has the given name.
        /// </summary>
        [Pure, CanBeNull]
        IEntityFlag GetFlag([NotNull] string name);

        void RemoveFlag([NotNull] string name);

        /// <summary>
        /// HasFlag also takes an optional context object, so its answer can depend on more than the
        /// name.
        /// </summary>
        [Pure]
        bool HasFlag([NotNull] string name, [CanBeNull] object contextObject);

        [NotNull, ItemNotNull]
        IList<IEntityFlag> GetFlagList();
    }
}
