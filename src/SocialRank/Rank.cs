/*
 * Five social ranks from Insignificant to Highest; Insignificant is the default.
 */
using JetBrains.Annotations;

namespace Telmetra.StarDynasties.Engine.SocialRank
{
    public enum Rank
    {
        [UsedImplicitly]Insignificant,
        [UsedImplicitly]Low,
        [UsedImplicitly]Medium,
        [UsedImplicitly]High,
        [UsedImplicitly]Highest,
    }
}
