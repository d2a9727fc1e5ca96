namespace Telmetra.StarDynasties.Engine
{
    /// <summary>
    /// House ranks, listed from lowest to highest.
    /// </summary>
    public enum HouseType
    {
        Noble,
        Ruling,
        Leading,
        Archon,
        /// <summary>
        /// Not a rank: a saved game summary whose house rank was not recorded.
        /// </summary>
        Unknown,
    }
}
