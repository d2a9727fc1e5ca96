/*
 * A persistable flag effect that hands out a non-null fleet strength modifier for a house.
 */
using JetBrains.Annotations;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Simulation.Flags;

namespace Telmetra.StarDynasties.Engine.Simulation.Military.Creator.HouseFleetStrengthFlagEffect
{
    internal interface IHouseFleetStrengthFlagEffect : IFlagEffect, IPersistable
    {
        [NotNull]
        IFleetStrengthModifier GetFleetStrengthModifier();
    }
}
