using JetBrains.Annotations;

namespace Telmetra.StarDynasties.Engine.Simulation.Morality
{
    /// <summary>
    /// Each base rule comes in a mitigated form as well.
    /// </summary>
    internal enum MoralRuleType
    {
        [UsedImplicitly]
        ThouShaltNot,

        [UsedImplicitly]
        ThouShaltNotMitigated,

        [UsedImplicitly]
        ThouShalt,

        [UsedImplicitly]
        ThouShaltMitigated,

        [UsedImplicitly]
        Favour,

        [UsedImplicitly]
        FavourMitigated
    }

    /// <summary>
    /// Rules for how a character answers another's past moral acts.
    /// </summary>
    internal enum ReciprocalMoralRuleType
    {
        [UsedImplicitly]Ingratitude,
        [UsedImplicitly]Forgiveness,
        [UsedImplicitly]Punishment,
        [UsedImplicitly]Repayment,
        [UsedImplicitly]NegatingGoodwill,
        [UsedImplicitly]Redemption,

        [UsedImplicitly]
        Justice
    }
}
