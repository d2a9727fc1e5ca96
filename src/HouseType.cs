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
    }
}
