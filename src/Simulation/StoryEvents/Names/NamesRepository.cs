/*
 * Gathers the names for one category from every NameListElement in the loaded config bundles,
 * joining each matching element's names into a single new list.
 */
using System;
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Memory.Collections;

namespace Telmetra.StarDynasties.Engine.Simulation.StoryEvents.Names
{
    internal class NamesRepository : INamesRepository
    {
        public NamesRepository(StoryEventsDom storyEventsDom)
        {
            if (storyEventsDom == null)
            {
                throw new ArgumentNullException("storyEventsDom");
            }
            StoryEventsDom = storyEventsDom;
        }

        private readonly StoryEventsDom StoryEventsDom;

        /// <summary>
        /// Returns a collection of names for the given category, as declared by
        /// various mods and the core game through ConfigBundles.
        /// </summary>
        public IList<string> GetNameList(NameCategory category)
        {
            List<string> list = new List<string>();
            // The element list is pooled and returned when the using block ends, but the result is
            // a separate list the caller may keep. Names repeated across mods are kept, and a
            // category with no elements gives an empty list.
            using (PooledList<NameListElement> elements = StoryEventsDom.ConfigBundles.Get<NameListElement>())
            {
                for (int i = 0; i < elements.Count; i++)
                {
                    if (elements[i].Category == category)
                    {
                        list.AddRange(elements[i].GetNames());
                    }
                }
            }
            return list;
        }
    }
}
