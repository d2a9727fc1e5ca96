/*
 * Rank within a house: head, important or member; Head is the zero default.
 */
using JetBrains.Annotations;

namespace Telmetra.StarDynasties.Engine.SocialRank
{
    public enum RankInHouse
    {
        [UsedImplicitly]Head,
        [UsedImplicitly]Important,
        [UsedImplicitly]Member,
    }
}
