/*
 * A persistable flag effect exposing a float bonus to replenish rate, marked as public API.
 */
using JetBrains.Annotations;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Simulation.Flags;

namespace Telmetra.StarDynasties.Engine.Simulation.Military.Creator
{
    internal interface IReplenishRateBonusFlagEffect : IFlagEffect, IPersistable
    {
        [PublicAPI]
        float Bonus { get; }
    }
}
