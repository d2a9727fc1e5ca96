/*
 * Four tactic effect types; Uncounterable is first and therefore the default value.
 */
using JetBrains.Annotations;

namespace Telmetra.StarDynasties.Engine.Simulation.Combat.CombatResolution
{
    public enum TacticEffectType
    {
        [UsedImplicitly]Uncounterable,
        [UsedImplicitly]Offense,
        [UsedImplicitly]Defense,
        [UsedImplicitly]Tactical
    }
}
