/*
 * Four actions available during combat buildup; FinishBuildup is first and therefore the default
 * value.
 */
using JetBrains.Annotations;

namespace Telmetra.StarDynasties.Engine.Simulation.Combat.Buildup
{
    internal enum BuildupActionType
    {
        [UsedImplicitly]FinishBuildup,
        [UsedImplicitly]JoinRequest,
        [UsedImplicitly]HireMercs,
        [UsedImplicitly]Retreat
    }
}
