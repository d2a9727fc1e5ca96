namespace Telmetra.StarDynasties.Engine.Simulation.States
{
    /// <summary>
    /// Display groups of entity states; flags default to 2000.
    /// </summary>
    internal enum StateGroup
    {
        Flag = 2000
    }
}
