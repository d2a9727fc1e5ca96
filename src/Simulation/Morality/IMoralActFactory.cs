/*
 * Builds the moral acts arising from an actor, an optional target character and a dictionary of
 * named parameters; the result and its items are never null.
 */
using System.Collections.Generic;
using JetBrains.Annotations;

namespace Telmetra.StarDynasties.Engine.Simulation.Morality
{
    internal interface IMoralActFactory
    {
        [NotNull, ItemNotNull]
        IEnumerable<MoralAct> GetMoralActs([NotNull] Character actor, [CanBeNull] Character targetCharacter,
                                           [NotNull] Dictionary<string, object> parameterDictionary);
    }
}
