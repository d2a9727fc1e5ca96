/*
 * Supplies the stored list of names for a given name category.
 */
using System.Collections.Generic;

namespace Telmetra.StarDynasties.Engine.Simulation.StoryEvents.Names
{
    internal interface INamesRepository
    {
        IList<string> GetNameList(NameCategory category);
    }
}
