/*
 * Result of one combat round: still inconclusive, or ended because one side is destroyed or
 * retreats; Inconclusive is the default.
 */
using JetBrains.Annotations;

namespace Telmetra.StarDynasties.Engine.Simulation.Combat.CombatResolution.Round
{
    public enum CombatRoundResult
    {
        [UsedImplicitly]
        Inconclusive,

        [UsedImplicitly]
        AttackerDestroyed,

        [UsedImplicitly]
        DefenderDestroyed,

        [UsedImplicitly]
        AttackerRetreats,

        [UsedImplicitly]
        DefenderRetreats
    }
}
