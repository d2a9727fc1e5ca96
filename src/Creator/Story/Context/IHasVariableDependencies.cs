/*
 * Appends the variables it depends on to a caller-supplied list.
 */
using System.Collections.Generic;

namespace Telmetra.StarDynasties.Engine.Creator.Story.Context
{
    interface IHasVariableDependencies
    {
        void AppendDependencies(IList<IVariable> dependencyList);
    }
}
