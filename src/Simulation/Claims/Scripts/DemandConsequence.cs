/*
 * Five outcomes a demand can lead to: rebellion by a non-ruling actor, by the actor or by the
 * target, or starting or ending a war.
 */
using System.Reflection;
using JetBrains.Annotations;

namespace Telmetra.StarDynasties.Engine.Simulation.Claims.Scripts
{
    [Obfuscation(Exclude = true)]
    internal enum DemandConsequence
    {
        [UsedImplicitly]NonRulerActorRebels,
        [UsedImplicitly]ActorRebels,
        [UsedImplicitly]TargetRebels,
        [UsedImplicitly]StartWar,
        [UsedImplicitly]EndWar
    }
}
