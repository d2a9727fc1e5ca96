using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Creator.Story.Config;
using Telmetra.StarDynasties.Engine.Memory.Collections;

namespace Telmetra.StarDynasties.Engine.Simulation.StoryEvents
{
    /// <summary>
    /// A <see cref="StoryEventsList{T}"/> of <see cref="ConfigBundle"/>
    /// </summary>
    internal class ConfigBundleList : StoryEventsList<ConfigBundle>
    {
        public ConfigBundleList(Game game)
            : base(game)
        {
        }

        /// <summary>
        /// Fills the given list with all elements from the list that are compatible
        /// with <paramref name="elementList"/>
        /// </summary>
        public IList<T> Append<T>(IList<T> elementList) where T : class, IConfigBundleElement
        {
            // Bundles are visited in list order, so the elements appear grouped by bundle in that
            // order.
            for (int i = 0; i < EventList.Count; i++)
            {
                EventList[i].Append<T>(elementList);
            }
            return elementList;
        }

        /// <summary>
        /// Only a PooledList argument makes the cast succeed; the caller owns the returned list and
        /// must dispose it. 1024 is an initial capacity, not a limit.
        /// </summary>
        public PooledList<T> Get<T>() where T : class, IConfigBundleElement
        {
            return Append<T>(PooledList<T>.Get(1024)) as PooledList<T>;
        }
    }
}
