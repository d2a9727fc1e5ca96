namespace Telmetra.StarDynasties.Engine.Simulation.Military
{
    /// <summary>
    /// Fleet strength modifier that is recomputed each time: it is removed and added again
    /// wherever it still applies.
    /// </summary>
    internal interface IDynamicFleetStrengthModifier : IFleetStrengthModifier
    {
    }
}
