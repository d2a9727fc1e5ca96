namespace Telmetra.StarDynasties.Engine
{
    /// <summary>
    /// Base of the handlers the simulation calls at its triggers (ticks, turns, loading).
    /// </summary>
    public interface ISimulationTriggerHandler
    {
    }
}
