/*
 * A persistable flag effect raising the skill increase rate for one house role by a float amount.
 */
using JetBrains.Annotations;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Simulation.Flags;

namespace Telmetra.StarDynasties.Engine.Simulation.Roles.Creator
{
    internal interface ISkillIncreaseRateBonusFlagEffect : IFlagEffect, IPersistable
    {
        [UsedImplicitly]
        HouseRole Role { get; }

        [UsedImplicitly]
        float Amount { get; }
    }
}
