namespace Telmetra.StarDynasties.Engine.Simulation.Morality
{
    /// <summary>
    /// Named strengths of a wrong; more negative values mean a heavier wrong.
    /// </summary>
    internal static class MoralAmount
    {
        public const int Trivial = -1;
        public const int Minor = -2;
    }

    /// <summary>
    /// Named moral strengths by rank, with their sign.
    /// </summary>
    internal static class MoralityWeights
    {
        public static class Rank
        {
            public const int Low_Neg = -1;
        }
    }
}
