/*
 * Rule types mirror three of MoralActType's kinds, each followed by a mitigated variant; Crime has
 * no rule type, and the ordinals differ from MoralActType's.
 */
using JetBrains.Annotations;

namespace Telmetra.StarDynasties.Engine.Simulation.Morality
{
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
}
