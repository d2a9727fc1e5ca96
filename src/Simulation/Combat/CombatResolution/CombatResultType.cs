/*
 * Outcome of a combat; NotYetConcluded is the zero default, so a fresh value reads as unresolved.
 */
using JetBrains.Annotations;

namespace Telmetra.StarDynasties.Engine.Simulation.Combat.CombatResolution
{
    internal enum CombatResultType
    {
        [UsedImplicitly]
        NotYetConcluded,

        [UsedImplicitly]
        AttackerWins,

        [UsedImplicitly]
        DefenderWins
    }
}
