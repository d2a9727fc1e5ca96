/*
 * Four kinds of moral act, each given a persisted value 0 to 3 that matches its declaration
 * position.
 */
using JetBrains.Annotations;
using Telmetra.StarDynasties.Engine.Persistence;

namespace Telmetra.StarDynasties.Engine.Simulation.Morality
{
    public enum MoralActType
    {
        [UsedImplicitly, PersistableEnumValue(0)]ThouShaltNot,
        [UsedImplicitly, PersistableEnumValue(1)]ThouShalt,
        [UsedImplicitly, PersistableEnumValue(2)]Crime,
        [UsedImplicitly, PersistableEnumValue(3)]Favour
    }
}
