/*
 * A persistable flag effect that gives a percentage modifier on generated wealth and may supply a
 * report row, or null.
 */
using JetBrains.Annotations;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Simulation.Flags;

namespace Telmetra.StarDynasties.Engine.Simulation.EconomySys.Creator
{
    internal interface IWealthGeneratedBonus : IFlagEffect, IPersistable
    {
        [Pure]
        float GetPercentageModifier();

        [PublicAPI]
        [CanBeNull]
        Text.IPersistableTextAppendable GetReportRow();
    }
}
