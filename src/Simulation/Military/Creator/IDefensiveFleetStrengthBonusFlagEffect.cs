/*
 * A flag effect tied to one non-null star system, supplying a fleet strength modifier that acts as
 * a defensive bonus there.
 */
using JetBrains.Annotations;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Simulation.Flags;

namespace Telmetra.StarDynasties.Engine.Simulation.Military.Creator
{
    internal interface IDefensiveFleetStrengthBonusFlagEffect : IFlagEffect, IPersistable
    {
        [NotNull]
        StarSystem StarSystem { get; }

        [NotNull]
        IFleetStrengthModifier GetFleetStrengthModifier();
    }
}
