/*
 * Lists the states an entity has at a given world time; the sequence and its items are never null.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using Telmetra.StarDynasties.Engine.DomainComponentModel;

namespace Telmetra.StarDynasties.Engine.Simulation.States
{
    internal interface IEntityStateChecker
    {
        [PublicAPI]
        [NotNull] [ItemNotNull]
        IEnumerable<IEntityState> Get([NotNull] Entity entity, WorldTime atTime);
    }
}
