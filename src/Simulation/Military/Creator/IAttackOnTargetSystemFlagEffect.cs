/*
 * A flag effect tied to one non-null target system, supplying a fleet strength modifier for
 * attacks on it.
 */
using JetBrains.Annotations;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Simulation.Flags;

namespace Telmetra.StarDynasties.Engine.Simulation.Military.Creator
{
    internal interface IAttackOnTargetSystemFlagEffect : IFlagEffect, IPersistable
    {
        [NotNull]
        StarSystem TargetSystem { get; }

        [NotNull]
        IFleetStrengthModifier GetFleetStrengthModifier();
    }
}
